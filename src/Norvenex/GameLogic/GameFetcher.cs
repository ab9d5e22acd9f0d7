/*
 * Interface with two calls: fetch, and passTurn taking an int turn id.
 */
using Norvenex.PWF.Messages;
using UnityEngine;
using Norvenex.Entity;

namespace Norvenex.GameLogic
{
    public interface GameFetcher
    {
        void fetch();
        void passTurn(int turn_id);
    }
}
