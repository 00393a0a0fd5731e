/*
 * Gives List<T> deque-style end access; front operations shift every element, and First or Last
 * throw on an empty list.
 */
using System.Collections.Generic;

public class Deque<T> : List<T> {
public T First
{
    get
    {
        return this[0];
    }
}
public T Last
{
    get
    {
        return this[Count - 1];
    }
}

public void AddFirst(T item)
{
    Insert(0, item);
}

public void AddLast(T item)
{
    Add(item);
}

public void RemoveFirst()
{
    RemoveAt(0);
}

public void RemoveLast()
{
    RemoveAt(Count - 1);
}


}
