using System.Collections.Generic;

namespace Extensions
{
    /// <summary>Hands out the elements of a list in turn, starting again after the last.</summary>
    public class CyclicList<T>
    {
        private readonly List<T> _list;
        private int _next;

        public CyclicList(List<T> list)
        {
            _list = new List<T>(list);
        }

        public T Get()
        {
            if (_list.Count == 0)
                return default(T);
            T item = _list[_next];
            _next = (_next + 1) % _list.Count;
            return item;
        }
    }
}

namespace Extensions
{
    /// <summary>A range of whole numbers from min (included) to max (left out), to draw from at random.</summary>
    public class RangeI
    {
        private readonly int _min;
        private readonly int _max;
        private int _last = int.MinValue;

        public RangeI(int min, int max)
        {
            _min = min;
            _max = max;
        }

        /// <summary>A value never the same as the one drawn just before, while the range holds another: a client's cloud draws
        /// its two things one after the other.</summary>
        public int GetRandom()
        {
            int value;
            do
            {
                value = UnityEngine.Random.Range(_min, _max);
            } while (value == _last && _max - _min > 1);

            _last = value;
            return value;
        }
    }
}
