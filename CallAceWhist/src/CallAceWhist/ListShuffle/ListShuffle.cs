/*
 * Redistributes the items of several lists among all their positions at random, while a
 * caller-supplied checker decides which items each list's restriction allows. The slots of all
 * lists form one shared pool that Shuffle clears and then refills from a randomly ordered stack of
 * the same items. Each item goes to a random allowed empty slot. Failing that, an occupant of an
 * allowed slot is moved to an empty slot it may take. Otherwise an occupant is evicted back onto
 * the stack. Finally each caller's list is rewritten in place, so every list keeps its length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallAceWhist.ListShuffle {
    class ListShuffler<TItem, TRestriction> {
        private IEnumerable<ShuffledList<TItem, TRestriction>> lists;
        private IEnumerable<ShuffledListSlot<TItem, TRestriction>> slots;
        private ItemLegalityChecker checker;
        private Random random;

        /// <summary>
        /// Returns whether an item may sit in a slot whose list carries the given restriction.
        /// </summary>
        public delegate bool ItemLegalityChecker(TItem item, TRestriction restrictions);
        /// <summary>
        /// Each dictionary key is a list that Shuffle will overwrite, and its value is that list's
        /// restriction. Both collections are materialised to arrays so the same slot objects
        /// persist across calls.
        /// </summary>
        public ListShuffler(Dictionary<List<TItem>, TRestriction> dict, ItemLegalityChecker checker) {
            random = new Random();
            this.checker = checker;
            lists = dict.Select(p => new ShuffledList<TItem, TRestriction>(p.Key, p.Value)).ToArray();
            slots = lists.SelectMany(l => l.slots).ToArray();
        }

        public void Shuffle() {

            // Every current item is pushed in random order, so the shuffled lists end up with
            // exactly the same multiset of items.
            Stack<TItem> unassignedList = new(slots.Select(s => s.Item).OrderBy(s => random.NextDouble()));

            foreach (ShuffledListSlot<TItem, TRestriction> slot in slots) {
                // Item values are left in place and get overwritten as placement proceeds. In the
                // branches below, only non-empty slots have their Item read.
                slot.Empty = true;
            }
            while (unassignedList.Count > 0) {
                TItem candidate = unassignedList.Pop();
                // These are the slots that allow this item, in random order. If none allow it,
                // First below throws, so every item must fit at least one list.
                ShuffledListSlot<TItem, TRestriction>[] candidateSlots = slots
                    .Where(s => checker(candidate, s.restriction))
                    .OrderBy(s => random.NextDouble())
                    .ToArray();

                IEnumerable<ShuffledListSlot<TItem, TRestriction>> emptyCandidateSlots = candidateSlots
                    .Where(s => s.Empty);

                if (emptyCandidateSlots.Count() > 0) {
                    // The query is lazy, and Empty is still true at this point, so the second
                    // First returns the same slot. Swapping these two lines would fill one slot
                    // and mark a different one.
                    emptyCandidateSlots.First().Item = candidate;
                    emptyCandidateSlots.First().Empty = false;
                } else {
                    // Reaching this branch means every allowed slot for the candidate is already
                    // occupied.
                    ShuffledListSlot<TItem, TRestriction>[] emptySlots = slots
                        .Where(s => s.Empty)
                        .OrderBy(s => random.NextDouble())
                        .ToArray();

                    // Keeps the occupied allowed slots whose current item could legally move into
                    // one of the empty slots.
                    ShuffledListSlot<TItem, TRestriction>[] movableCandidates = candidateSlots
                        .Where(s => emptySlots.Any(e => checker(s.Item, e.restriction)))
                        .OrderBy(s => random.NextDouble())
                        .ToArray();
                    
                    if (movableCandidates.Length > 0) {
                        ShuffledListSlot<TItem, TRestriction> movableSlot = movableCandidates.First();
                        TItem newCandidate = movableSlot.Item;
                        movableSlot.Item = candidate;

                        // A match is guaranteed by the filter above, and the random order of
                        // emptySlots makes the chosen one random.
                        ShuffledListSlot<TItem, TRestriction> freedSlot = emptySlots
                            .Where(e => checker(newCandidate, e.restriction))
                            .First();
                        freedSlot.Item = newCandidate;
                        freedSlot.Empty = false;
                    } else {
                        // No occupant can move, so the candidate displaces a random allowed
                        // occupant. That occupant is pushed back, leaving the stack size unchanged
                        // for this step.
                        ShuffledListSlot<TItem, TRestriction> pickedSlot = candidateSlots.First();
                        TItem pickedItem = pickedSlot.Item;
                        pickedSlot.Item = candidate;
                        unassignedList.Push(pickedItem); 
                    }
                }
            }
            // Lists are rewritten only after all items are placed, each in its own slot order.
            foreach (ShuffledList<TItem, TRestriction> list in lists) {
                list.UpdateList();
            }
        }
    }

    class ShuffledList<TItem, TRestriction> {
        public readonly TRestriction restriction;
        private List<TItem> originalList;
        public readonly IEnumerable<ShuffledListSlot<TItem, TRestriction>> slots;
        public ShuffledList(List<TItem> list, TRestriction restriction) {
            originalList = list;
            // Creates one slot per original item, in list order. Passing this lets each slot read
            // its list's restriction.
            slots = list.Select(i => new ShuffledListSlot<TItem, TRestriction>(this, i)).ToArray();
            this.restriction = restriction;
        }

        public void UpdateList() {
            // Clearing and refilling changes the caller's own list object rather than replacing
            // it.
            originalList.Clear();
            foreach(ShuffledListSlot<TItem, TRestriction> slot in slots) {
                originalList.Add(slot.Item);
            }
        }        
    }

    class ShuffledListSlot<TItem, TRestriction> {
        private ShuffledList<TItem, TRestriction> list;
        public TRestriction restriction => list.restriction;
        public TItem Item { get; set; }

        /// <summary>
        /// This flag only matters during Shuffle; the constructor leaves it false.
        /// </summary>
        public bool Empty { get; set; }

        public ShuffledListSlot(ShuffledList<TItem, TRestriction> list, TItem item) {
            this.list = list;
            Item = item;
        }
    }

}
