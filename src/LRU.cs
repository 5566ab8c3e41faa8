/*
 * Holds up to capacity entries: a dictionary gives lookup, and a doubly linked list orders entries
 * from most recently used at head to least at tail. Put and TryGetValue move their entry to head,
 * and a Put of a new key at capacity evicts the tail. A Sprite value that leaves the cache by
 * eviction, by being replaced with a different value, or by Remove has its texture returned to
 * Pools and is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class LRU<TKey, TValue> {
    private class Node {
        public Node Next { get; set; }
        public Node Previous { get; set; }
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }

    private readonly int capacity;
    private readonly Dictionary<TKey, Node> entries;
    private Node head;
    private Node tail;

    public LRU(int capacity) {
        this.capacity = capacity;
        this.entries = new Dictionary<TKey, Node>();
        this.head = null;
    }

    public void Put(TKey key, TValue value) {

        Node entry;
        if (!this.entries.TryGetValue(key, out entry)) {
            entry = new Node { Key = key, Value = value };

            // At capacity the tail node goes. A Sprite value is torn down first, then tail steps
            // back to the previous node, and an emptied list also clears head.
            if (this.entries.Count >= this.capacity) {
				
				if (tail.Value is Sprite) {
					var sprite = (Sprite)(object)tail.Value;
					Util.Log("DESTROYING LRU SPRITE: " + sprite.texture.width + " x " + sprite.texture.height);
					
					Pools.PutBackTexture2D(sprite.texture);
					entries.Remove(tail.Key);
					UnityEngine.Object.Destroy(sprite);
				} else {
					this.entries.Remove(this.tail.Key);
				}
				
                this.tail = this.tail.Previous;
                if (this.tail != null) {
                    this.tail.Next = null;
                } else {
                    this.head = null;
                }
            }

            this.entries.Add( key, entry );
        } else if (entry.Value is Sprite && !ReferenceEquals(entry.Value, value)) {
            // A Sprite that is replaced goes back to the pool too.
            var sprite = (Sprite)(object)entry.Value;
            Pools.PutBackTexture2D(sprite.texture);
            UnityEngine.Object.Destroy(sprite);
        }

        // A new node has no links yet, so MoveToHead only places it before the old head. On the
        // very first Put head was null, so the check below also makes the node the tail.
        entry.Value = value;
        this.MoveToHead( entry );

        if (this.tail == null) {
            this.tail = this.head;
        }
    }

    public bool TryGetValue(TKey key, out TValue value) {
        value = default(TValue);

        Node entry;
        if (!this.entries.TryGetValue(key, out entry)) {
            return false;
        }

        this.MoveToHead(entry);
        value = entry.Value;
        return true;
    }

    public void Remove( TKey key ) {
        Node entry;
        if (!this.entries.TryGetValue(key, out entry)) {
            return;
        }

        // Moving the entry to head first means unlinking only has to advance head. Afterwards tail
        // still equals entry only when entry was the sole node.
        this.MoveToHead( entry );

        this.head = entry.Next;
        if (this.head != null) {
            this.head.Previous = null;
        }
        if (this.tail == entry) {
            this.tail = null;
        }
				
		if (entry.Value is Sprite) {
			var sprite = (Sprite)(object)entry.Value;
			Pools.PutBackTexture2D(sprite.texture);
			UnityEngine.Object.Destroy(sprite);
		}
		entries.Remove(entry.Key);
    }

	/// <summary>
	/// Splices entry out from between its neighbours and relinks it before head. If entry was the
	/// tail, its previous neighbour becomes the new tail.
	/// </summary>
	private void MoveToHead(Node entry) {
		
        if (entry == this.head || entry == null)
            return;

        var next = entry.Next;
        var previous = entry.Previous;

        if (next != null) {
            next.Previous = entry.Previous;
        }

        if (previous != null) {
            previous.Next = entry.Next;
        }

        entry.Previous = null;
        entry.Next = this.head;

        if (this.head != null) {
            this.head.Previous = entry;
        }

        this.head = entry;

        if (this.tail == entry) {
            this.tail = previous;
        }
    }
}
