/*
 * Double-ended queue over a fixed array of preallocated TrackQueueItem objects that are reused
 * rather than created. pos is the array slot of the front element, and element i lives at (pos +
 * i) % capacity. Pushes move pos or count, clear the recycled item and return it for the caller to
 * fill, while pops return items that stay in the array and are cleared by a later push.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackQueue{
    [SerializeField]
    private TrackQueueItem[] queue;
    [SerializeField]
    private int _count;

    public int count {
        get {
            return _count;
        }
        private set {
            _count = value;
        }
    }
    public int capacity { get; private set; }
    [SerializeField]
    private int pos;

    /// <summary>
    /// Every slot gets an item up front so pushes never allocate.
    /// </summary>
    public TrackQueue(int pMaxCapacity) {
        capacity = pMaxCapacity;
        queue = new TrackQueueItem[capacity];
        for (int itemIdx = 0; itemIdx < queue.Length; ++itemIdx) {
            queue[itemIdx] = new TrackQueueItem();
        }
    }
    
    /// <summary>
    /// Returns a reference to the first track in the list
    /// </summary>
    /// <returns></returns>
    public TrackQueueItem PeekFront () {
        if (count == 0) {
            throw new Exception("Cannot peek with a count of 0");
        }
        return queue[GetArrayIndex(0)];
    }

    /// <summary>
    /// Removes the first element from the list
    /// </summary>
    /// <returns></returns>
    public TrackQueueItem PopFront() {
        if (count == 0) {
            throw new Exception("Cannot pop with a count of 0");
        }
        TrackQueueItem item = queue[GetArrayIndex(0)];
        // The front moves forward with wrap-around, e.g. capacity 4 and pos 3 gives pos 0.
        pos = (pos + 1) % capacity;
        count--;
        return item;
    }

    /// <summary>
    /// Returns a reference to the last track in the list
    /// </summary>
    /// <returns></returns>
    public TrackQueueItem PeekBack() {
        if (count == 0) {
            throw new Exception("Cannot peek with a count of 0");
        }
        return queue[GetArrayIndex(count - 1)];
    }

    /// <summary>
    /// Removes the last element from the lsit
    /// </summary>
    /// <returns></returns>
    public TrackQueueItem PopBack() {
        if (count == 0) {
            throw new Exception("Cannot pop with a count of 0");
        }
        TrackQueueItem item = queue[GetArrayIndex(count - 1)];
        count--;
        return item;
    }

    /// <summary>
    /// Add another element to the back of the list
    /// </summary>
    /// <returns></returns>
    public TrackQueueItem PushBack() {
        // The check uses capacity - 1, so the queue holds at most capacity - 1 items; capacity 8
        // allows 7.
        if (count >= capacity - 1) {
            throw new Exception("Max capacity reached");
        }
        count++;
        var item = PeekBack();
        item.Clear();
        return item;
    }

    /// <summary>
    /// Add another element to the front of the list
    /// </summary>
    /// <returns></returns>
    public TrackQueueItem PushFront() {
        if (count >= capacity - 1) {
            throw new Exception("Max capacity reached");
        }
        // pos steps back with wrap-around before count grows, so PeekFront lands on the new slot.
        pos--;
        if (pos < 0) {
            pos = capacity - 1;
        }
        count++;
        var item = PeekFront();
        item.Clear();
        return item;
    }

    private int GetArrayIndex (int pElementIndex) {
        if (pElementIndex < 0) {
            throw new Exception("pElementIndex can't be negative");
        }
        if (pElementIndex >= count) {
            throw new Exception(string.Format("ElementIndex {0} is greater than TrackQueue Count {1}", pElementIndex, count));
        }
        // Example: capacity 4, pos 3, element 2 maps to (3 + 2) % 4 = 1.
        return (pos + pElementIndex) % capacity;
    }

    /// <summary>
    /// The setter is private; Insert and Move use it to rearrange item references.
    /// </summary>
    public TrackQueueItem this [int pElementIndex] {
        get {
            return queue[GetArrayIndex(pElementIndex)];
        }
        private set {
            queue[GetArrayIndex(pElementIndex)] = value;
        }
    }

    /// <summary>
    /// Insert an element at the specified index
    /// </summary>
    /// <returns></returns>
    public TrackQueueItem Insert(int pElementIndex) {
        // Pushes a cleared item at the back, then shifts the later elements one step toward the
        // back and places it at pElementIndex. E.g. with 3 items, inserting at 1 pushes to count
        // 4, copies 2 to 3 and 1 to 2, and puts the new item at 1.
        TrackQueueItem item = PushBack();
        int i = count;
        while (--i > pElementIndex) {
            this[i] = this[i - 1];
        }
        this[pElementIndex] = item;
        return item;
    }


    /// <summary>
    /// Swaps the item references held at the two positions.
    /// </summary>
    public void Swap (int pElementIndexA, int pElementIndexB) {
        int iA = GetArrayIndex(pElementIndexA);
        int iB = GetArrayIndex(pElementIndexB);
        TrackQueueItem item = queue[iA];
        queue[iA] = queue[iB];
        queue[iB] = item;
    }

    /// <summary>
    /// Rotates the range so the element at From lands at To while the elements between shift one
    /// step toward From; equal indices do nothing.
    /// </summary>
    public void Move(int pElementIndexFrom, int pElementIndexTo) {
        if (pElementIndexFrom < pElementIndexTo) {
            TrackQueueItem item = this[pElementIndexFrom];
            for (int i = pElementIndexFrom; i < pElementIndexTo; ++i) {
                this[i] = this[i + 1];
            }
            this[pElementIndexTo] = item;
        }
        else if (pElementIndexFrom > pElementIndexTo) {
            TrackQueueItem item = this[pElementIndexFrom];
            for (int i = pElementIndexFrom; i > pElementIndexTo; --i) {
                this[i] = this[i - 1];
            }
            this[pElementIndexTo] = item;
        }
    }

    /// <summary>
    /// Clears every slot, not only the used ones, and puts the front back at array slot 0.
    /// </summary>
    public void Clear () {
        for (int itemIdx = 0; itemIdx < queue.Length; ++itemIdx) {
            queue[itemIdx].Clear();
        }
        count = 0;
        pos = 0;
    }
}
