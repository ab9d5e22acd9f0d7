/*
 * A turn engine for a snakes-and-ladders style board game with up to four roles. It holds players,
 * dice, teleporters and tokens, decides turn order and time-outs, and reports visible changes to
 * an IGameViewHandler as queued events. A master instance drives the game itself through updateTo,
 * RollTheDie and MovePiece. A non-master instance asks its GameFetcher for new state and applies
 * it with loadFromState. Snapshots travel as RoomSectionState objects from getState. section_id
 * works as a sequence number: a DiceResult is accepted only when its sectionId is exactly one past
 * the current value, and most state changes increment it.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norvenex.GameLogic
{

	public class GameLogic
	{
		public TimeProvider timeProvider;

		/// <summary>
		/// Turn phases: waiting for the current role to roll, waiting for it to play a die, waiting
		/// for queued move animations to finish, and game over.
		/// </summary>
		public enum State
		{
			WToRoll,
			WToMove,
			WToAnimation,
			EndGame,
			WTOSERVER,
		}


		private EndGameData endGameData;
		public State state
		{
			set
			{
				if (_state == State.EndGame)
				{
					_state = value;
				}
				_state = value;
			}
			get
			{
				return _state;
			}
		}



		/// <summary>
		/// Every Player starts with this many remain_warnings. passTurn removes one per missed turn
		/// and kicks the player once fewer than one is left, so the third miss removes them.
		/// </summary>
		public const int maxWarnings = 3;
		/// <summary>
		/// Caps both the master catch-up loop in updateTo and the teleporter chain followed in
		/// GetKeyTargetCells.
		/// </summary>
		public const int maxIterations = 100;

		public int turn_id = -1;
		public int totalCellNumber = 100;
		public int diceNumbers = 2;
		public List<Dice> dices = new List<Dice>();
		/// <summary>
		/// Role that held the previous turn; ChangeTurn sets it and sends it as prvRole.
		/// </summary>
		public int oldRole = -1;
		public int currentRole = -1;
		public int previousTurn = -1;
		public int pieceCount = 1;
		/// <summary>
		/// Turn length in the same units as GetTime; ChangeTurn adds it to the turn start to get
		/// turnTime.end.
		/// </summary>
		public int maxTurnTime = 15000;
		public bool InAnimation = false;
		public bool isMaster;
		public TurnTimeData turnTime = new TurnTimeData();
		/// <summary>
		/// MovePiece refuses any move while turn_id is at or below this value.
		/// </summary>
		public int passdTurn = -1;
		public int roledTurn = -1;
		public bool is_terminal;
		public int section_id;

		public RandomProvider randomProvider = new SimpleRandomProvider();
		public State _state;

		List<DiceResult> diceres = new List<DiceResult>();


		/// <summary>
		/// Created lazily with two slots by addPlayerToRole, so a real team id must be 0 or 1. A
		/// teamId of -1 means the player has no team.
		/// </summary>
		public Team[] teams;
		public Player[] players;
		public Board board;
		public Player myPlayer;
		public GameData.BoardMap boardMap;
		/// <summary>
		/// Grace period the master adds to turnTime.end before it times out a roll or a move.
		/// </summary>
		public int extra_time;
		/// <summary>
		/// Origin subtracted from timeProvider time in GetRealTime, so all game times are relative
		/// to room start.
		/// </summary>
		public long room_start_time;
		/// <summary>
		/// Live tokens keyed by id. addToken and removeToken keep this map and each cell's token
		/// list in step.
		/// </summary>
		Dictionary<int, TokenItem> tokens = new Dictionary<int, TokenItem>();
		public IGameViewHandler handler;
		public GameFetcher fetcher;




		/// <summary>
		/// role_id indexes the four-slot players array, so it must be 0 to 3, and an existing
		/// player in that slot is replaced. A team of -1 skips team registration.
		/// </summary>
		public Player addPlayerToRole(int role_id, int team)
		{
			players[role_id] = new Player(role_id, pieceCount, this);
			players[role_id].teamId = team;
			if (team != -1)
			{
				if (teams == null)
				{
					teams = new Team[2];
				}
				if (teams[team] == null)
				{
					teams[team] = new Team();
				}
				teams[team].addPlayer(players[role_id]);
			}
			return players[role_id];
		}


		/// <summary>
		/// The board is built before any Player exists, because the Player constructor reads
		/// core.board.mainCells. The dices list is sized once here from diceNumbers.
		/// </summary>
		public GameLogic(GameData.BoardMap mapData, int maxTurnTime, int diceNumbers)
		{
			boardMap = mapData;
			board = new Board(boardMap);
			players = new Player[4];
			this.maxTurnTime = maxTurnTime;
			this.diceNumbers = diceNumbers;

			dices = new List<Dice>();
			for (int i = 0; i < diceNumbers; i++)
			{
				dices.Add(new Dice(this, i));
			}
		}


		/// <summary>
		/// Only diceNumbers changes; the dices list keeps its size. Each non-null player gets a
		/// ChangeDiceEvent carrying the new count, and nothing is queued without a handler.
		/// </summary>
		public void setAllPlayerDieNumbers(int count)
		{
			diceNumbers = count;
			foreach (var player in players)
			{
				if (player != null)
				{
					if (handler != null)
					{
						handler.addSingleAnimation(new GameLogic.ChangeDiceEvent()
						{
							numberOfdie = diceNumbers,
							playerIndex = player.role,
						});
					}
				}
			}
		}

		/// <summary>
		/// Builds a snapshot of the current turn. result.turnTime is the same TurnTimeData object
		/// as the live field, not a copy, and its now is first stamped with the master's simulated
		/// clock.
		/// </summary>
		public RoomSectionState getState(bool forFirst)
		{

			RoomSectionState result = new RoomSectionState();
			result.turn_id = turn_id;
			result.section_id = section_id;
			result.state = state;
			turnTime.now = simulating_time;
			result.turnTime = turnTime;
			result.current_role = currentRole;
			{
				result.current_state = new RoomSectionState.CheckPointState();
				result.current_state.players = new List<Player.State>();
				foreach (var p in players)
				{
					if (p != null)
					{
						result.current_state.players.Add(p.getState());
					}
				}
			}
			{
				result.current_state.dice = new List<RoomSectionState.Die>();
				foreach (var d in dices)
				{
					// At most diceNumbers dice are reported, even if the dices list is longer.
					if (result.current_state.dice.Count < diceNumbers)
					{
						result.current_state.dice.Add(d.getState());
					}
				}
			}
			{
				// Tokens are included only when forFirst is true. Otherwise the list stays null,
				// and loadFromState leaves the receiver's tokens untouched.
				if (forFirst)
				{
					result.current_state.tokens = new List<TokenItem.State>();
					foreach (var t in tokens)
					{
						result.current_state.tokens.Add(t.Value.getState());
					}
				}
			}

			{
				// Copies the first six values of the random provider's range, so getRandomRange
				// must return at least six entries.
				result.current_state.diceNumberRange = new List<int>();
				var r = randomProvider.getRandomRange();
				for (int i = 0; i < 6; i++)
				{
					result.current_state.diceNumberRange.Add(r[i]);
				}
			}
			result.endGameData = endGameData;
			return result;
		}

		/// <summary>
		/// Applies a snapshot in a fixed order: turn fields and phase, end-game callback, player
		/// positions, dice, tokens, clock, turn-change notification, and finally an update pass.
		/// </summary>
		public void loadFromState(RoomSectionState inp)
		{
			int old_turn_id = turn_id;
			turn_id = inp.turn_id;
			section_id = inp.section_id;
			turnTime = inp.turnTime;
			if (state != inp.state)
			{
				state = inp.state;
			}
			if (state == State.EndGame)
			{
				endGameData = inp.endGameData;
				onEndGame(endGameData);
			}
			if (handler != null)
			{
				handler.addDebugTrigger("loadFromState " + inp.turn_id);
			}
			if (inp.current_state != null)
			{

				// Positions are recorded before any setState call, so the second loop can queue an
				// immediateMove only for pieces whose cell actually changed.
				Dictionary<int, Cell> oldCells = new Dictionary<int, Cell>();
				foreach (var p in inp.current_state.players)
				{
					if (p != null)
					{
						// Every player id in the snapshot must already have a Player in the
						// matching slot; only piece 0 is tracked.
						oldCells[p.id] = players[p.id].pieces[0].currentCell;
						players[p.id].setState(p);
					}
				}
				foreach (var p in inp.current_state.players)
				{
					if (p != null)
					{
						if (handler != null)
						{
							if (players[p.id].pieces[0].currentCell != oldCells[p.id])
							{
								handler.addSingleAnimation(new Piece.Event()
								{
									type = Piece.Event.Type.immediateMove,
									target = players[p.id].pieces[0],
									endCell = players[p.id].pieces[0].currentCell
								});
							}
						}
					}
				}
			}

			if (inp.current_state.dice != null)
			{
				for (int i = 0; i < inp.current_state.dice.Count; i++)
				{
					// The snapshot must not carry more dice than the dices list holds.
					dices[i].setState(inp.current_state.dice[i], inp.current_role);
				}
			}

			if (inp.current_state.tokens != null)
			{
				for (int i = 0; i < inp.current_state.tokens.Count; i++)
				{
					var s = inp.current_state.tokens[i];

					// A token id seen for the first time is created at cell 0 and registered, so
					// the view gets a Create event, before its state is applied.
					if (!tokens.ContainsKey(s.id))
					{
						var token = generateToken(0, s.id);
						token.setState(s);
						addToken(token);
					}
					tokens[s.id].setState(s);
				}
			}
			// The local simulated clock is taken from the snapshot's now, so time-based checks
			// follow the sender's clock.
			simulating_time = inp.turnTime.now;



			// Turn-change events fire only when the turn id moved. extra_client_time is reset so
			// the new turn starts with no client offset.
			if (old_turn_id != inp.turn_id)
			{
				turn_id = inp.turn_id;
				this.currentRole = inp.current_role;
				extra_client_time = 0;
				if (handler != null)
				{
					handler.changeTurn(new ChangeTurnEvent()
					{
						currentTurnId = inp.turn_id,
						time = turnTime.start,
						currentRole = inp.current_role,
						prvRole = oldRole
					});
					if (diceNumbers == 1)
					{
						handler.addSingleAnimation(new ChangeDiceEvent()
						{
							numberOfdie = 1,
							playerIndex = currentRole,
						});
					}
				}
			}
			update();
		}

		/// <summary>
		/// Master's simulated clock. updateTo advances it, and ChangeTurn, RollTheDie and passTurn
		/// use it as their time base.
		/// </summary>
		int simulating_time;


		public int last_now;
		/// <summary>
		/// Offset subtracted from real time in GetTime; set_extra_client_time keeps it between 0
		/// and 4000.
		/// </summary>
		public int extra_client_time = 0;

		/// <summary>
		/// Returns timeProvider time minus room_start_time, truncated to int, or 0 when there is no
		/// provider.
		/// </summary>
		public int GetRealTime()
		{
			if (timeProvider == null)
				return 0;
			return (int)(timeProvider.getTime() - room_start_time);
		}
		/// <summary>
		/// For example, real time 10000 with extra_client_time 1500 gives 8500.
		/// </summary>
		public int GetTime()
		{
			return GetRealTime() - extra_client_time;
		}
		/// <summary>
		/// Time elapsed since the current turn started.
		/// </summary>
		public int getTurnTime()
		{
			return GetTime() - turnTime.start;
		}

		/// <summary>
		/// WToRoll always counts as an action. WToMove counts only while some WToPlay die still has
		/// a legal target. Every other phase returns false.
		/// </summary>
		public bool isCurrentRoleHaveAction()
		{
			if (state == State.EndGame)
				return false;
			if (state == State.WToRoll)
				return true;
			if (state == State.WToMove)
			{
				for (int i = 0; i < dices.Count; i++)
				{
					if (dices[i].state == Dice.State.WToPlay)
					{
						if (CheckDieNumIsValid(currentRole, i))
						{
							return true;
						}
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Every instance with a fetcher fetches. Only the client whose own role holds the turn, on
		/// a time-out and outside the animation phase, first asks the fetcher to pass the turn.
		/// </summary>
		public void requestNewTurn(bool timeout = false)
		{
			if (fetcher != null)
			{
				if (myPlayer != null && currentRole == myPlayer.role)
				{
					if (timeout)
					{
						if (state != State.WToAnimation)
						{
							fetcher.passTurn(turn_id);
						}
					}
					fetcher.fetch();
				}
				else
				{
					fetcher.fetch();
				}
			}
		}

		int generator;



		/// <summary>
		/// Sequential ids starting at 0, used for tokens created without an explicit id.
		/// </summary>
		private int generateObjectId()
		{
			return generator++;
		}


		void onEndGame(EndGameData data)
		{
			if (handler != null)
			{
				handler.onEndGame(data);
			}
		}
		/// <summary>
		/// Ends the game with role as winner. endTime is the current time plus how far the
		/// animation end lies past the turn end. For example, now 20000, end 18000 and animation
		/// end 19500 give 21500.
		/// </summary>
		void doEndGame(int role)
		{
			section_id++;
			var winnerTeam = players[role].teamId;

			endGameData = new EndGameData()
			{
				endTime = GetTime() + turnTime.picesAnimationTime - (int)turnTime.end,
				winerRole = role,
				winnerTeam = winnerTeam,
				winnerRols = new HashSet<int>(),
			};
			endGameData.winnerRols.Add(role);
			endGameData.tokens = new int[4];
			for (int i = 0; i < 4; i++)
			{
				if (players[i] != null)
					endGameData.tokens[i] = players[i].tokens;
			}

			// With a real winning team, every living teammate joins winnerRols next to the winning
			// role.
			if (winnerTeam > -1)
			{
				for (int i = 0; i < 4; i++)
				{
					if (players[i] != null)
					{
						if (players[i].teamId == winnerTeam && players[i].is_alive)
						{
							endGameData.winnerRols.Add(i);
						}
					}
				}
			}

			state = State.EndGame;
			onEndGame(endGameData);
		}

		/// <summary>
		/// Clamps to 0..4000: 5000 becomes 4000 and -20 becomes 0.
		/// </summary>
		public void set_extra_client_time(int x)
		{
			if (x > 4000)
				x = 4000;
			if (x < 0)
				x = 0;
			extra_client_time = x;
		}

		/// <summary>
		/// Master: each branch ends in a break, so one call makes at most one phase transition, and
		/// the clock is then moved to GetTime. Client: it only asks for new state once the
		/// animation deadline has passed or no legal move is left.
		/// </summary>
		public void updateTo(int now)
		{
			last_now = now;

			if (state == State.EndGame)
				return;
			if (isMaster)
			{
				for (int i = 0; now > simulating_time && i < maxIterations; i++)
				{
					if (state == State.EndGame)
						return;

					if (state == State.WToRoll)
					{
						// Before a time-out, simulating_time is set to the deadline so passTurn
						// times its 500 animation window from the deadline, not from a late now.
						// For example, end 15000 and now 15200 give an animation end of 15500.
						if (now <= turnTime.end + extra_time)
							break;

						simulating_time = turnTime.end + extra_time;
						timeOut(currentRole);
						break;
					}

					if (state == State.WToMove)
					{
						if (isCurrentRoleHaveAction())
						{
							if (now <= turnTime.end + extra_time)
								break;

							simulating_time = turnTime.end + extra_time;
							timeOut(currentRole);
							break;
						}
						else
						{
							// With nothing left to play, the turn changes at once, using the
							// current simulated clock as the new turn start.
							ChangeTurn();
							break;
						}
					}

					if (state == State.WToAnimation)
					{
						// The next turn starts exactly at the animation end, because
						// simulating_time is set to it before ChangeTurn.
						if (now <= turnTime.picesAnimationTime)
							break;

						simulating_time = turnTime.picesAnimationTime;
						ChangeTurn();
						break;
					}

				}

				simulating_time = GetTime();
				return;
			}


			// client 
			if (GetTime() > turnTime.picesAnimationTime + extra_client_time)
			{
				requestNewTurn(true);
			}
			if (state == State.WToMove)
			{
				if (!isCurrentRoleHaveAction())
				{
					requestNewTurn(true);
				}
			}


		}
		public void update()
		{
			updateTo(GetTime());
		}
		/// <summary>
		/// Master only. Starts turn 0 for role 0, with the animation end equal to the turn end.
		/// </summary>
		public void SetFirstTurn()
		{
			if (!isMaster)
				return;
			turn_id = 0;
			currentRole = 0;
			state = State.WToRoll;
			turnTime.start = 0;
			turnTime.now = 0;
			turnTime.end = maxTurnTime;
			turnTime.picesAnimationTime = turnTime.end;
		}
		/// <summary>
		/// Picks the lowest-index living player. If none is alive, the loop leaves currentRole at
		/// 3.
		/// </summary>
		public void SetFirstRole()
		{
			if (!isMaster)
				return;

			currentRole = 0;
			for (int i = 0; i < 4; i++)
			{

				currentRole = i;
				if (players[currentRole] != null && players[currentRole].is_alive)
				{
					break;
				}
			}
		}
		/// <summary>
		/// Steps around the players array up to four times to reach the next living player. For
		/// example, from role 1 with slot 2 empty and role 3 alive, it lands on 3. If no other
		/// player is alive, four steps wrap back to the same role.
		/// </summary>
		public void ChangeTurn()
		{
			if (state == State.EndGame)
			{
				return;
			}
			oldRole = currentRole;
			for (int i = 0; i < 4; i++)
			{
				currentRole = (currentRole + 1) % (players.Length);
				if (players[currentRole] != null && players[currentRole].is_alive)
				{
					break;
				}
			}
			turn_id++;
			section_id++;
			// The new turn runs from the simulated clock for maxTurnTime, and its animation end
			// starts equal to its end.
			turnTime.start = simulating_time;
			turnTime.now = simulating_time;
			turnTime.end = turnTime.start + maxTurnTime;
			turnTime.picesAnimationTime = turnTime.end;
			InAnimation = false;
			state = State.WToRoll;


			for (int i = 0; i < dices.Count; i++)
			{
				dices[i].SetDefaults();
			}

			if (handler != null)
			{
				handler.changeTurn(new ChangeTurnEvent()
				{
					currentTurnId = turn_id,
					time = simulating_time,
					currentRole = currentRole,
					prvRole = oldRole
				});
			}
			if (handler != null && diceNumbers == 1)
			{
				handler.addSingleAnimation(new ChangeDiceEvent()
				{
					numberOfdie = 1,
					playerIndex = currentRole,
				});
			}
		}

		/// <summary>
		/// True when every piece of the player at this index sits on a base cell.
		/// </summary>
		private bool IsAllInBase(int teamIndex)
		{
			Player p = players[teamIndex];
			for (int j = 0; j < p.pieces.Length; j++)
			{
				if (!p.pieces[j].currentCell.baseCell)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Master only, and only while waiting for a roll. It produces numbers without changing
		/// state; the result must be passed to useRoleOfTheDie to take effect.
		/// </summary>
		public DiceResult RollTheDie(long ttime)
		{
			if (state == State.EndGame)
				return null;

			if (!isMaster)
				return null;

			if (state != State.WToRoll)
				return null;
			// The roll time may be at most 500 before the simulated clock. For example, clock 8000
			// and ttime 7000 give 7500, so time becomes 8500.
			if (ttime < simulating_time - 500)
				ttime = simulating_time - 500;

			DiceResult result = new DiceResult()
			{
				time = ttime + 1000,
				sectionId = section_id + 1,
				die_numbers = new List<int>(),
			};
			for (int i = 0; i < diceNumbers; i++)
			{
				int[] die_numbers = randomProvider.getOneDie();
				result.die_numbers.Add(die_numbers[0]);
			}
			return result;
		}
		/// <summary>
		/// handler must be set here, because it is called without a null check once the roll is
		/// accepted.
		/// </summary>
		public void useRoleOfTheDie(DiceResult inp)
		{
			if (tryUseRoleOfTheDie(inp))
			{
				handler.animateDiceToValue(currentRole, inp);
			}
		}

		/// <summary>
		/// A stale or repeated result fails the sectionId check and changes nothing. Otherwise each
		/// die gets its number and a WToPlay or UnPlayable state, recorded in inp.die_state, and
		/// extra dice are hidden.
		/// </summary>
		private bool tryUseRoleOfTheDie(DiceResult inp)
		{
			if (inp == null)
				return false;
			if (section_id + 1 != inp.sectionId)
			{
				return false;
			}
			if (state == State.EndGame)
			{
				if (handler != null)
				{
					handler.onEndGame(endGameData);
				}
				return false;
			}
			state = State.WToMove;
			section_id = inp.sectionId;
			inp.die_state.Clear();
			for (int i = 0; i < inp.die_numbers.Count; i++)
			{
				dices[i].currentDieNumbers = inp.die_numbers[i];
				if (CheckDieNumIsValid(currentRole, i))
				{
					dices[i].state = Dice.State.WToPlay;
				}
				else
				{
					dices[i].state = Dice.State.UnPlayable;
				}
				inp.die_state.Add(dices[i].state);
			}

			for (int i = inp.die_numbers.Count; i < dices.Count; i++)
			{
				dices[i].setState(new RoomSectionState.Die()
				{
					value = 0,
					state = Dice.State.Invisible,
				}, currentRole);
			}

			SetDiceSelectables(currentRole);

			state = State.WToMove;
			previousTurn = currentRole;

			if (inp.die_numbers.Count == 1)
			{
				handler.addSingleAnimation(new ChangeDiceEvent()
				{
					numberOfdie = 1,
					playerIndex = currentRole,
				});
			}

			// option cell
			handler.addSingleAnimation(new OptionEvent()
			{
				cellsIdx = new List<int>() {
					1,
					7,
				},
			});

			// skipable delay
			{
				// The delay until the roll's own time is clamped to 0..1000. If no die can be
				// played, the turn ends now and the animation window lasts dt + 1000. For example,
				// roll time 8500 and clock 8000 give dt 500, so the animation ends at 9500.
				long dt = inp.time - simulating_time;
				if (dt < 0)
					dt = 0;
				if (dt > 1000)
					dt = 1000;
				if (!isCurrentRoleHaveAction())
				{
					//client  can get new turn instantly
					turnTime.end = simulating_time;
					turnTime.picesAnimationTime = simulating_time + (int)dt + 1000;
					if (state != State.EndGame)
					{
						state = State.WToAnimation;
					}
				}
			}

			return true;

		}
		/// <summary>
		/// The now argument is not read; the result comes from the clock through getTurnTime.
		/// </summary>
		public long GetRemainingTimeMs(long now)
		{
			return maxTurnTime - getTurnTime();
		}
		public void timeOut(int turn_id)
		{
			if (!isMaster)
				return;
			passTurn(turn_id);
		}
		/// <summary>
		/// Does nothing unless the current role still has an action. Otherwise it costs one
		/// warning, opens a 500 animation window and moves to WToAnimation, so the master's next
		/// updateTo pass calls ChangeTurn.
		/// </summary>
		public void passTurn(int turn_id)
		{
			if (!isMaster)
				return;
			if (!isCurrentRoleHaveAction())
				return;
			players[currentRole].remain_warnings -= 1;
			players[currentRole].warnings_changes += 1;
			turnTime.picesAnimationTime = simulating_time + 500;
			section_id++;
			if (state != State.EndGame)
			{
				state = State.WToAnimation;
			}
			if (handler != null)
			{
				handler.changeWarnning(currentRole);
			}

			if (players[currentRole].remain_warnings < 1)
			{
				kickPlayer(currentRole);
			}
		}

		/// <summary>
		/// Master only. The kicked piece returns to base, then the living players and their teams
		/// are counted to decide whether the game ends.
		/// </summary>
		public void kickPlayer(int role)
		{
			if (!isMaster)
				return;
			if (state == State.EndGame)
				return;
			players[role].is_alive = false;
			players[role].pieces[0].GoToBase();

			int alive_players_count = 0;
			int lastLiveRole = -1;

			HashSet<int> aliveTeams = new HashSet<int>();

			if (handler != null)
				handler.onKickPlayer(players[role]);

			for (int i = 0; i < 4; i++)
			{
				if (players[i] != null && players[i].is_alive)
				{
					aliveTeams.Add(players[i].teamId);
					lastLiveRole = i;
					alive_players_count++;
				}
			}

			// Fewer than two living players ends the game, with the last one found as winner.
			if (alive_players_count < 2)
			{
				doEndGame(lastLiveRole);
			}

			else if (aliveTeams.Count < 2)
			{
				// When all survivors share one set, the game ends only if that set is a real team;
				// several teamless survivors keep playing.
				if (!aliveTeams.Contains(-1))
				{
					doEndGame(lastLiveRole);
				}
			}
		}

		/// <summary>
		/// Validates turn, phase, role and die, marks the die Played, then moves piece 0 through
		/// GetKeyTargetCells, which also queues the step, hit and teleporter animations. handler
		/// must be set.
		/// </summary>
		public bool MovePiece(int teamIndex, int dieIndex)
		{
			if (turn_id <= passdTurn) return false;
			if (state != State.WToMove) return false;
			if (teamIndex != currentRole) return false;
			if (dices[dieIndex].state != Dice.State.WToPlay) return false;

			dices[dieIndex].state = Dice.State.Played;


			Piece p = players[teamIndex].pieces[0];
			if (!p.IsMoveAllowed(dices[dieIndex].currentDieNumbers)) return false;

			List<Cell> InChangeCells = new List<Cell>()
			{
				dices[dieIndex].targetCellIndex
			};
			handler.addSingleAnimation(new Dice.Event()
			{
				type = Dice.Event.Type.stomp,
				ownerRole = currentRole,
				index = dieIndex,
				vlaue = dices[dieIndex].currentDieNumbers,
				cellOpetions = InChangeCells,
			});

			// Moves the piece and lengthens picesAnimationTime by the animation cost of each step.
			p.GetKeyTargetCells(dices[dieIndex].currentDieNumbers);
			// Re-checks the remaining dice from the new position.
			SetDiceSelectables(teamIndex);
			InAnimation = true;
			if (!isCurrentRoleHaveAction())
			{
				if (state != State.EndGame)
				{
					// Pulls the animation end forward by the unused turn time, then ends the turn
					// now. For example, end 15000, animation end 16200 and now 9000 give animation
					// end 10200 and end 9000.
					turnTime.picesAnimationTime = turnTime.picesAnimationTime - ((int)turnTime.end - GetTime());
					turnTime.end = GetTime();
					state = State.WToAnimation;
				}
			}
			handler.animateMoves(currentRole, dieIndex);
			if (isMaster)
			{
				section_id++;
			}
			return true;
		}


		/// <summary>
		/// Only the current role can have a valid die. It checks the last piece, which is piece 0
		/// when pieceCount is 1.
		/// </summary>
		public bool CheckDieNumIsValid(int teamIndex, int diceIndex)
		{
			if (teamIndex != currentRole) return false;
			return players[teamIndex].pieces[pieceCount - 1].IsMoveAllowed(dices[diceIndex].currentDieNumbers);
		}

		/// <summary>
		/// Keeps each die's state in line with the current position. A WToPlay die with no target
		/// becomes UnPlayable. An UnPlayable die that now has a target becomes WToPlay and queues a
		/// wtoplay event. Other states keep their state, but their target is cleared.
		/// </summary>
		public void SetDiceSelectables(int teamIndex)
		{
			Piece p = players[teamIndex].pieces[pieceCount - 1];
			for (int i = 0; i < diceNumbers; i++)
			{
				dices[i].targetCellIndex = null;
				if (dices[i].state == Dice.State.WToPlay)
				{
					Cell res = p.GetTargetCell(dices[i].currentDieNumbers);
					dices[i].targetCellIndex = res;
					if (res == null)
					{
						dices[i].state = Dice.State.UnPlayable;
					}
				}
				if (dices[i].state == Dice.State.UnPlayable)
				{

					Cell res = p.GetTargetCell(dices[i].currentDieNumbers);
					dices[i].targetCellIndex = res;
					if (res != null)
					{
						dices[i].state = Dice.State.WToPlay;
						handler.addSingleAnimation(new Dice.Event()
						{
							turnId = turn_id,
							type = Dice.Event.Type.wtoplay,
							ownerRole = currentRole,
							index = i,
							vlaue = dices[i].currentDieNumbers,
							cellOpetions = new List<Cell>() { dices[i].targetCellIndex },
						});
					}
				}
			}
		}



		/// <summary>
		/// cellIndex indexes board.mainCells. A tid of -1 draws a fresh generated id; any other
		/// value is used as given.
		/// </summary>
		public TokenItem generateToken(int cellIndex, int tid = -1)
		{
			var result = new TokenItem(this);
			if (tid == -1)
			{
				result.id = generateObjectId();
			}
			else
			{
				result.id = tid;
			}

			result.currentCell = board.mainCells[cellIndex];
			return result;
		}

		/// <summary>
		/// The token is added to its cell's list, and the map entry for its id is overwritten if
		/// one exists.
		/// </summary>
		public void addToken(TokenItem t)
		{
			t.currentCell.tokens.Add(t);
			tokens[t.id] = t;
			if (handler != null)
			{
				handler.addSingleAnimation(new TokenItem.Event()
				{
					token = t,
					type = TokenItem.Event.Type.Create,
					inCell = t.currentCell,
				});
			}
		}

		/// <summary>
		/// Unknown ids are ignored, and no view event is queued for a removal.
		/// </summary>
		public void removeToken(int tid)
		{
			if (tokens.ContainsKey(tid))
			{
				tokens[tid].currentCell.tokens.Remove(tokens[tid]);
				tokens.Remove(tid);
			}
		}

		public class RoomSectionState
		{
			public int turn_id;
			public int section_id;
			public TurnTimeData turnTime;
			public int current_role;
			public int next_role;
			public State state;

			public CheckPointState prv_state;
			public CheckPointState current_state;
			public EndGameData endGameData;

			public class Die
			{
				public int value;
				public Dice.State state;
			}

			public class CheckPointState
			{
				public List<Die> dice;
				public List<Player.State> players;
				public List<TokenItem.State> tokens;
				public List<int> diceNumberRange;
			}

		}

		public class EndGameData
		{
			public long endTime;
			public int winerRole;
			public long[] prizes;
			public int[] tokens;
			public string winerUserId;
			public int winnerTeam;
			public HashSet<int> winnerRols;
		}



		/// <summary>
		/// Times are in GetTime's clock. end is the roll or move deadline; picesAnimationTime is
		/// when queued animations finish and the next turn may begin.
		/// </summary>
		public class TurnTimeData
		{
			public int start;
			public int now;
			public int end;
			public int picesAnimationTime;
		}

		/// <summary>
		/// die_state is filled by tryUseRoleOfTheDie, so getState(i) works only after the result
		/// has been accepted.
		/// </summary>
		public class DiceResult
		{
			public long time = -1;
			public int sectionId;
			public List<int> die_numbers;
			internal List<Dice.State> die_state = new List<Dice.State>();

			public Dice.State getState(int i)
			{
				return die_state[i];
			}
		};

		public class Event
		{
			public int animationChanelId;
		};

		public class WaitSecEvent : Event
		{
			public int milisec;
			private float time;

			public WaitSecEvent(float time)
			{
				this.time = time;
			}
		}

		public class OptionEvent : Event { public List<int> cellsIdx; }

		public class ChangeTurnEvent : Event
		{
			public int currentTurnId;
			public int prvRole;
			public int currentRole;
			public int time;
		}

		public class ChangeDiceEvent : Event
		{
			public int numberOfdie;
			public int playerIndex;
		}

		public class OnMoveableDiceEvent : Event
		{
		}

		public class Piece : BoardObject
		{
			public int pieceIndex;
			public Player player;


			/// <summary>
			/// SetCell registers the new piece as the occupant of its starting base cell.
			/// </summary>
			public Piece(Player player, int pieceIndex, Cell currentCell) : base(player.core)
			{
				this.pieceIndex = pieceIndex;
				this.player = player;
				SetCell(currentCell);
			}

			/// <summary>
			/// A cell tracks one occupant, so the old cell is cleared first. Reaching the end cell
			/// makes a master instance end the game with this piece's role as winner.
			/// </summary>
			public void SetCell(Cell cell)
			{
				if (currentCell != null)
				{
					currentCell.currentPiece = null;
				}
				currentCell = cell;
				cell.currentPiece = this;
				cell.onPieceEnter(this);
				if (currentCell.endCell)
				{
					if (core.isMaster)
					{
						core.doEndGame(player.role);
					}
				}
			}


			/// <summary>
			/// A move is legal when a target cell exists and is empty or held by another player's
			/// piece, which will be hit.
			/// </summary>
			public bool IsMoveAllowed(int moveCount)
			{
				Cell cell = GetTargetCell(moveCount);
				if (cell == null)
					return false;
				if (cell.currentPiece != null)
				{
					return cell.currentPiece.player != this.player;
				}
				return true;
			}


			/// <summary>
			/// From a base cell the target is moveCount itself. The result is null when the target
			/// is not positive or exceeds the path length. The board fills only cells 0 to 100, so
			/// a target from 101 to 199 also yields null; for example, 97 plus 5 gives null.
			/// </summary>
			public Cell GetTargetCell(int moveCount, bool runInGame = false)
			{
				int target = currentCell.index + moveCount;

				if (currentCell.baseCell)
				{
					target = moveCount;
				}

				//Exceeding the goal
				if (target > this.player.pathCells.Length)
				{
					return null;
				}
				if (target <= 0)
				{
					return null;
				}

				var dir = 1;
				if (moveCount < 0)
				{
					dir = -1;
				}

				List<Cell> path = new List<Cell>();


				// When runInGame is true, each step queues a MoveOneStep event and adds 300 to the
				// animation time, so a move of 3 adds 900. Passing over a snake cell also queues a
				// playerClose event.
				if (runInGame)
				{
					for (int i = 1; i <= Math.Abs(moveCount); i++)
					{
						core.handler.addSingleAnimation(new Piece.Event()
						{
							type = Piece.Event.Type.MoveOneStep,
							target = player.pieces[0],
							startCell = player.pathCells[currentCell.index + (i - 1) * dir],
							endCell = player.pathCells[currentCell.index + i * dir],
						});
						core.turnTime.picesAnimationTime += 300;
						path.Add(player.pathCells[currentCell.index + i * dir]);
						if (player.pathCells[currentCell.index + i * dir].teleporter != null)
						{
							if (player.pathCells[currentCell.index + i * dir].teleporter.isSnake)
							{
								core.handler.addSingleAnimation(new Teleporter.Event()
								{
									type = Teleporter.Event.Type.playerClose,
									teleporter = player.pathCells[currentCell.index + i * dir].teleporter,
								});
							}
						}
					}
				}
				return player.pathCells[target];
			}

			/// <summary>
			/// A hit costs 792 of extra animation time. The other piece is sent to its base before
			/// SetCell, so the cell ends up owned by this piece.
			/// </summary>
			public void takeCell(Cell nextCell)
			{
				if (nextCell == null)
					return;

				if (nextCell.currentPiece != null)
				{
					core.turnTime.picesAnimationTime += 792;
					if (core.handler != null)
					{
						core.handler.addSingleAnimation(new Piece.Event()
						{
							type = Piece.Event.Type.takeHit,
							hitterPiece = this,
							target = nextCell.currentPiece,
							startCell = nextCell,
							endCell = nextCell.currentPiece.player.baseCells[0]
						});

					}
					nextCell.currentPiece.GoToBase();
				}
				SetCell(nextCell);
			}

			/// <summary>
			/// After the base 300 and per-step costs, the piece follows chained teleporters until
			/// it lands on a cell without one. A ladder adds 800 and a snake adds 800 + 1333 =
			/// 2133.
			/// </summary>
			public void GetKeyTargetCells(int moveCount)
			{
				core.turnTime.picesAnimationTime += 300;
				Cell nextCell = GetTargetCell(moveCount, true);

				if (nextCell == null) return;

				takeCell(nextCell);

				for (int i = 0; i < maxIterations; i++)
				{
					if (currentCell.teleporter == null)
						break;

					core.turnTime.picesAnimationTime += 800;
					if (currentCell.teleporter.isSnake)
					{
						core.turnTime.picesAnimationTime += 1333;
					}
					core.handler.addSingleAnimation(new Piece.Event()
					{
						type = !currentCell.teleporter.isSnake ? Piece.Event.Type.jumpWithLader : Piece.Event.Type.jumpWithSnake,
						target = player.pieces[0],
						startCell = currentCell,
						endCell = (currentCell.teleporter.endCell),
						teleporter = currentCell.teleporter,
					});

					takeCell(currentCell.teleporter.endCell);
				}
			}

			public void GoToBase()
			{
				SetCell(player.baseCells[pieceIndex]);
			}
			public class Event : GameLogic.Event
			{
				public enum Type
				{
					/// <summary>
					/// SkipableDelay is fixed at 7, so ChangeTurn is 8 and MoveOneStep is 9.
					/// </summary>
					immediateMove, move, jumpWithLader, jumpWithSnake, takeHit, playerClose, SkipableDelay = 7, ChangeTurn, MoveOneStep,
				}
				public Type type;
				public Cell startCell;
				public Cell endCell;
				public Piece target;
				public Teleporter teleporter;
				public Piece hitterPiece;
				public int dieIndex;
				public List<Cell> path;
			};
		}

		public class Team
		{
			internal void addPlayer(Player player)
			{
				players.Add(player);
			}

			public List<Player> players = new List<Player>();
		}
		public class Player
		{
			public int warnings_changes;
			public int remain_warnings = GameLogic.maxWarnings;
			public int role = -1;
			/// <summary>
			/// Each player gets its own base cell at index 0 that is not on the board, so pieces at
			/// base never block one another.
			/// </summary>
			public Cell[] baseCells = new Cell[1];
			public Cell[] pathCells = new Cell[101];
			public Piece[] pieces;
			public string userId;
			public bool is_alive = true;
			public GameLogic core;
			public int teamId = -1;
			public int tokens;
			public Player(int role, int pieceCount, GameLogic core)
			{
				this.role = role;
				this.core = core;
				pieces = new Piece[pieceCount];

				for (int i = 0; i < baseCells.Length; i++)
				{
					baseCells[i] = new Cell(0, true);
				}

				for (int i = 0; i < pieces.Length; i++)
				{
					pieces[i] = new Piece(this, i, baseCells[i]);
				}

				// The default 101-slot path is replaced by the board's shared main cells, so every
				// role walks the same path.
				pathCells = core.board.mainCells;
			}


			/// <summary>
			/// id and role both carry role, and only piece 0's cell index is stored.
			/// </summary>
			public State getState()
			{
				return new State
				{
					id = role,
					cell_idx = pieces[0].currentCell.index,
					remain_warning = remain_warnings,
					is_alive = is_alive,
					tokens = tokens,
					teamId = teamId,
					role = role,
				};
			}

			/// <summary>
			/// The piece is moved through SetCell, so snapshot moves also fire cell token hooks and
			/// the end-cell check.
			/// </summary>
			public void setState(State r)
			{
				teamId = r.teamId;
				role = r.role;

				pieces[0].SetCell(pathCells[r.cell_idx]);

				if (remain_warnings != r.remain_warning)
				{
					// warnings_changes holds how many warnings were lost since the last local
					// value, and the view is told.
					warnings_changes = remain_warnings - r.remain_warning;
					remain_warnings = r.remain_warning;
					if (core.handler != null)
					{
						core.handler.changeWarnning(role);
					}
				}

				// Only a change from alive to kicked is applied and reported; a snapshot cannot
				// bring a player back.
				if (is_alive)
				{
					if (!r.is_alive)
					{
						is_alive = r.is_alive;
						if (core.handler != null)
						{
							core.handler.onKickPlayer(this);
						}
					}
				}

				if (tokens != r.tokens)
				{
					tokens = r.tokens;

				}
			}
			public class State
			{
				public int id;
				public int cell_idx;
				public int tokens;
				public int remain_warning = GameLogic.maxWarnings;
				public bool is_alive = true;
				public int teamId = -1;
				public int role = -1;
			}
		}

		public class Cell
		{
			public Piece currentPiece;
			public Teleporter teleporter;
			public bool baseCell;
			public bool endCell;
			public int index;
			public List<TokenItem> tokens = new List<TokenItem>();
			public Cell(int ind, bool isBase = false, bool isEnd = false, Teleporter tlp = null)
			{
				index = ind;
				baseCell = isBase;
				endCell = isEnd;
				teleporter = tlp;
			}
			/// <summary>
			/// Walks the list from the end, so a token that removes itself from tokens during its
			/// callback does not cause another to be skipped.
			/// </summary>
			public void onPieceEnter(Piece p)
			{
				for (int i = tokens.Count - 1; i >= 0; i--)
				{
					tokens[i].onPieceEnter(p);
				}
			}
		}
		public class Board
		{
			/// <summary>
			/// Two hundred slots, of which only indexes 0 to 100 are filled. Cell 100 is the end
			/// cell.
			/// </summary>
			public Cell[] mainCells = new Cell[100 * 2];

			public Board(GameData.BoardMap bmap)
			{
				List<GameData.MapItem> items = bmap.items;
				for (int i = 0; i <= 100; i++)
				{
					mainCells[i] = new Cell(i, false, i == 100);
				}

				int idc = 0;
				if (items != null)
				{
					foreach (var m in items)
					{
						Teleporter t = new Teleporter()
						{
							id = idc++,
							isSnake = m.isSnake,
							startCell = mainCells[m.start],
							endCell = (mainCells[m.end]),
						};
						// A teleporter is attached to its start cell only; a later item with the
						// same start replaces the earlier one.
						mainCells[m.start].teleporter = t;
					}
				}
			}
		}

		public class Teleporter
		{
			public bool isSnake;
			public Cell startCell;
			public Cell endCell;
			public int id;
			public class Event : GameLogic.Event
			{
				public enum Type
				{
					playerClose = 1,
				}
				public Type type;
				public Teleporter teleporter;
			};
		}


		public class Dice
		{
			public GameLogic logic;
			public enum State
			{
				WToRoll = 1,
				WToPlay = 2,
				UnPlayable = 3,
				Played = 4,
				Invisible = 5,
			}
			public int currentDieNumbers;
			public Cell targetCellIndex;
			public int index;
			public State state;

			public Dice(GameLogic l, int idx)
			{
				logic = l;
				this.index = idx;
				SetDefaults();
			}
			/// <summary>
			/// Called for every die at each turn change, so a die always starts a turn with no
			/// number and no target.
			/// </summary>
			public void SetDefaults()
			{
				currentDieNumbers = 0;
				targetCellIndex = null;
				state = State.WToRoll;
			}

			public RoomSectionState.Die getState()
			{
				return new RoomSectionState.Die()
				{
					state = state,
					value = currentDieNumbers,
				};
			}

			/// <summary>
			/// Events are queued only when the state changes, so repeated snapshots stay quiet;
			/// handler must be set whenever they fire.
			/// </summary>
			public void setState(RoomSectionState.Die d, int role)
			{
				if (state != d.state)
				{
					if (d.state == Dice.State.WToPlay)
					{
						logic.handler.addSingleAnimation(new Dice.Event()
						{
							turnId = logic.turn_id,
							type = Dice.Event.Type.wtoplay,
							ownerRole = role,
							index = this.index,
							vlaue = this.currentDieNumbers,
							cellOpetions = new List<Cell>() { targetCellIndex },
						});
					}

					if (d.state == Dice.State.WToRoll)
					{
						logic.handler.addSingleAnimation(new Dice.Event()
						{
							type = Dice.Event.Type.wtorole,
							ownerRole = role,
							index = this.index,
							vlaue = this.currentDieNumbers,
							cellOpetions = new List<Cell>() { targetCellIndex },
						});
					}
				}
				state = d.state;
				currentDieNumbers = d.value;

			}

			public class Event : GameLogic.Event
			{
				public enum Type
				{
					stomp = 1,
					wtoplay = 2,
					unplayable = 3,
					played = 4,
					wtorole = 5,
					show = 6,
					hide = 7,
				}
				public int turnId;
				public Type type;
				public int ownerRole;
				public int index;
				public int vlaue;
				public List<Cell> cellOpetions;
			};
		}
	}
}
