using System;

using System.Collections.Generic;

namespace Extensions
{
    /// <summary>
    /// Hands out each item once in random order; after every item has been given out it refills
    /// from the source copy, so no repeats within a round.
    /// </summary>
    public class RandomList<T>
    {
        private List<T> _source;
        private List<T> _list;
        public RandomList(List<T> list)
        {
            // fill internal list
            _source = new List<T>(list);
            _list = new List<T>(list);
        }

        public RandomList(T[] array) : this(new List<T>(array))
        {
        }

        public T Get()
        {
            // check whether we have any elements
            if (_list.Count == 0)
            {
                // no elements left, so refill list
                Reset();

                // check if there wasn't an empty list passed into constructor
                if (_list.Count == 0)
                {
                    // Reached only when the source list itself is empty.
                    return default(T); // can't give you anything, so default
                }
            }

            // get a random element from the list
            int index = UnityEngine.Random.Range(0, _list.Count);
            T item = _list[index];

            // remove it from the list, we obey fate and don't allow repetitions
            _list.RemoveAt(index);
            return item;
        }

        private void Reset()
        {
            // A fresh copy, so removals in Get never shrink _source.
            _list = new List<T>(_source);
        }
    }
}
