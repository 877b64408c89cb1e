/*
 * Deals items in random order without repeats. Positions 0 to _index form the undrawn region.
 * NextItem swaps a random pick to the end of that region and shrinks it. Add and Reset refill the
 * bag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVATIA;

/////////////////////////////////////////////////////////////////////////////////////////////////
// ShuffleBag:
// A collection of items that come out randomly, but each item can only be shown X amount of times until the bag is empty
/////////////////////////////////////////////////////////////////////////////////////////////////

public class ShuffleBag<T> : IEnumerable<T>
{
    private List<T> _items;
    private int _index;
    private Random _rand;

    public ShuffleBag()
    {
        _rand = new Random();
        _items = new List<T>();
    }

    System.Collections.IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public int Count { get { return _items.Count; } }

    public void Add(T item, uint count = 1u)
    {
        for (uint i = 0u; i < count; i++)
            _items.Add(item);

        // Adding refills the whole bag, so any draws already made are undone.
        _index = _items.Count - 1;
    }

    public T NextItem()
    {
        // With three items, draws pick from 0..2 and then 0..1. The third draw returns items[0]
        // and refills the bag. On an empty bag, items[0] throws.
        if (_index < 1)
        {
            _index = _items.Count - 1;
            return _items[0];
        }

        var i = _rand.Next(_index + 1);
        var selected = _items[i];

        _items[i] = _items[_index];
        _items[_index] = selected;

        _index--;
        return selected;
    }

    public void Reset()
    {
        _index = _items.Count - 1;
    }

    public void Clear()
    {
        _items.Clear();
        _index = 0;
    }

    /// <summary>
    /// Yields Count draws, continuing from the bag's current position instead of starting a fresh
    /// round.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        var i = 0;
        var len = _items.Count;

        while (i < len)
        {
            yield return NextItem();
            i++;
        }
    }
}
