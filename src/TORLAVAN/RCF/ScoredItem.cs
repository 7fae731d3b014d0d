/*
 * Records one scored item: its identifier, a state that starts Unscored and a Count left at zero.
 */
using TORLAVAN.Model.Data.Content;
using UnityEngine;

namespace TORLAVAN.RCF
{
    public class ScoredItem
    {
        public enum State
        {
            Unscored, Pass, Fail
        }

        public readonly string Item;
        public State ItemState;
        public int Count;


        public ScoredItem(string item)
        {
            this.Item = item;
            this.ItemState = State.Unscored;
        }
    }
}
