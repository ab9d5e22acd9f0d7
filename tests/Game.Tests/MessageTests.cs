/*
 * Round-trips messages along the path they take over the socket. Each message is wrapped in a
 * DataContainer frame, serialized to JSON text, UTF-8 encoded and LZ4-wrapped, then unwrapped,
 * decoded, parsed and deserialized back as a BaseMsg. The test checks that the type survives, that
 * re-serializing gives a JSON tree equal to the frame's body, and that chosen fields keep their
 * values, including a UTC date, a game state and an error detail.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GameData;
using LZ4;
using Newtonsoft.Json.Linq;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.GameMessage;
using Norvenex.MetaMessage;
using RALVORIAStandalone.Core.ClientMessage;
using Xunit;

/// <summary>Messages through the frame envelope and the LZ4 wrap, as they cross the socket.</summary>
public class MessageTests
{
    /// <summary>
    /// sent returns the frame's body as built, before any encoding, so the caller can compare it
    /// with the re-serialized result.
    /// </summary>
    static BaseMsg roundTrip(BaseMsg msg, out JToken sent)
    {
        var frame = new DataContainer(msg) { msgId = 1, _sessionId = "s1" };
        sent = frame.body;
        var wire = LZ4Codec.Wrap(Encoding.UTF8.GetBytes(frame.Serialize()));
        var back = DataContainer.Deserialize(Encoding.UTF8.GetString(LZ4Codec.Unwrap(wire)));
        // The frame's msgId of 1 must survive the trip.
        Assert.Equal(1, back.msgId);
        return (BaseMsg)ClientSerilizer.deserilizerAll(back.body, typeof(BaseMsg));
    }

    [Fact]
    public void EachKindOfMessageComesBackAsSent()
    {
        // A two-player logic with a turn time of 15000, both roles filled and the first turn set,
        // gives getState a real game state to carry.
        var logic = new GameLogic(new BoardMap { items = new List<MapItem>() }, 15000, 2) { isMaster = true };
        logic.addPlayerToRole(0, -1);
        logic.addPlayerToRole(1, -1);
        logic.SetFirstTurn();
        var messages = new BaseMsg[]
        {
            new UserProfileResult { reqId = "7", data = new UserDataEsencial { id = "u1", displayName = "Sara", avatarId = 4, win = 2, lastUpdateFromServer = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc) } },
            new GameConfigResult { roomId = "r1", senderId = "u1", data = logic.getState(true) },
            new RPCError { reqId = "8", code = 404, detail = "unknown-rpc", message = "Unknown request" },
        };
        foreach (var msg in messages)
        {
            var back = roundTrip(msg, out var sent);
            Assert.IsType(msg.GetType(), back);
            // DeepEquals compares whole JSON trees, so any field lost or changed on either side
            // fails the test.
            Assert.True(JToken.DeepEquals(sent, ClientSerilizer.serilizerAll(back, typeof(BaseMsg))));
        }

        var profile = (UserProfileResult)roundTrip(messages[0], out _);
        Assert.Equal("Sara", profile.data.displayName);
        Assert.Equal(((UserProfileResult)messages[0]).data.lastUpdateFromServer, profile.data.lastUpdateFromServer);
        var state = ((GameConfigResult)roundTrip(messages[1], out _)).data;
        // The two players come back with roles 0 and 1.
        Assert.Equal(new[] { 0, 1 }, state.current_state.players.ConvertAll(p => p.role));
        Assert.Equal(GameLogic.Dice.State.WToRoll, state.current_state.dice[1].state);
        // The 15000 passed to the constructor must come back as turnTime.end.
        Assert.Equal(15000, state.turnTime.end);
        Assert.Equal("unknown-rpc", ((RPCError)roundTrip(messages[2], out _)).detail);
    }
}
