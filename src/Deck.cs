/*
 * Encodes playing cards as integers and tracks one shuffled deck for dealing. A card is (rank + 1)
 * * 16 + suit, with rank 2 to 14 and suit 0 to 3, so the rank sits above the low four bits and the
 * suit in them, while 0 stands for no card. Static helpers convert between this code,
 * two-character names such as "Ah", and English rank words. Each instance keeps a shuffled list to
 * deal from and a set of excluded cards. reset rebuilds both, removeCard only excludes a card, and
 * removeRandomCard deals past excluded cards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Deck
{
    /// <summary>
    /// All 52 encoded cards, built once by the static constructor in rank order with clubs, hearts,
    /// diamonds and spades within each rank; reset copies from it.
    /// </summary>
    public static int[] deck;
    static Deck()
    {
        deck = new int[52];
        int d = 0;
        for (int i = 2; i <= 14; i++)
        {
            // Rank 2 gives 48 to 51 for clubs to spades, and Ace (14) gives 240 to 243.
            deck[d++] = (i + 1) * 16;
            deck[d++] = (i + 1) * 16 + 1;
            deck[d++] = (i + 1) * 16 + 2;
            deck[d++] = (i + 1) * 16 + 3;
        }
    }

    List<int> possibleCards = new List<int>();
    /// <summary>
    /// Cards excluded from dealing, used as a set whose value is always 1.
    /// </summary>
    Dictionary<int, int> removedCards = new Dictionary<int, int>();

    public Deck()
    {
        reset();
    }
    public static int getRank(char c) //2-14
    {
        switch (c)
        {
            case 'T':
                return 10;
            case 'J':
                return 11;
            case 'Q':
                return 12;
            case 'K':
                return 13;
            case 'A':
                return 14;
            default:
                // Digits '2' to '9' map to 2 to 9 by character offset, and no other input is
                // checked.
                return c - '0';
        }
    }
    public static int getSuitIndex(char i) //0-3
    {
        switch (i)
        {
            case 'c':
                return 0;
            case 'h':
                return 1;
            case 'd':
                return 2;
            case 's':
                return 3;
        }
        return -1;
    }
    public static char getSuitName(int i)
    {
        switch (i)
        {
            case 0:
                return 'c';
            case 1:
                return 'h';
            case 2:
                return 'd';
            case 3:
                return 's';
        }
        return '?';
    }
    public static char getCardName(int card)
    {
        return getCardNameFromRank(returnCardRank(card));
    }
    public static char getCardNameFromRank(int rank)
    {
        if (rank >= 10)
        {
            switch (rank)
            {
                case 10:
                    return 'T';
                case 11:
                    return 'J';
                case 12:
                    return 'Q';
                case 13:
                    return 'K';
                case 14:
                    return 'A';
            }
        }
        return (char)('0' + rank);
    }
    public static int returnCardRank(int card)
    {
        // Undoes the + 1 in the encoding: 241 >> 4 is 15, minus 1 gives rank 14 (Ace), and 241 &
        // 15 gives suit 1 (hearts).
        return (card >> 4) - 1;
    }
    public static int returnSuit(int card)
    {
        return (card & 15);
    }
    public static string fullCardName(int card)
    {
        // 0 is the empty-card code and is shown as "--".
        if (card == 0)
            return "--";
        int rank = returnCardRank(card);
        int suit = returnSuit(card);
        return ("" + getCardNameFromRank(rank) + getSuitName(suit));
    }

    public static int encodeCard(string card)
    {
        if (card.Length == 0)
            return 0;
        // Any name containing an uppercase X is treated as an unknown card and encodes to 0.
        if (card.Contains("X"))
        {
            return 0;
        }
        else
        {
            // Normalizes case so "aH" becomes "Ah" before lookup, and only the first two
            // characters are read.
            card = card.Substring(0, 1).ToUpper() + card.Substring(1, 1).ToLower();
            int rank = getRank(card[0]);
            int suit = getSuitIndex(card[1]);
            // For "Ah": rank 14, suit 1, (15 << 4) + 1 = 241.
            return ((rank + 1) << 4) + suit;
        }
    }
    public void reset()
    {
        possibleCards.Clear();
        removedCards.Clear();
        for (int i = 0; i < deck.Length; i++)
        {
            possibleCards.Add(deck[i]);
        }
        // The order depends on the shared Game.random passed in, so deals follow that generator's
        // state.
        PokerUtils.ShufflePseudoRandom(Game.random, possibleCards);
    }
    public void removeCard(int card)
    {
        if (card == 0)
            return;
        // Only marks the card; it stays in possibleCards and is skipped when dealt, and repeated
        // removals are ignored.
        if (removedCards.ContainsKey(card) == false)
            removedCards.Add(card, 1);
    }
    public bool cardInDeck(int card)
    {
        // Returns true for any code not removed or dealt since the last reset, including codes
        // that are not real cards.
        if (removedCards.ContainsKey(card))
            return false;
        return true;
    }
    /**
    Actually removes the card from remaining deck
    */
    public int removeRandomCard()
    {
        int card;
        // Pops from the front until it finds a card that is not excluded; if every remaining card
        // is excluded, the list empties and the indexer throws.
        do { card = possibleCards[0]; possibleCards.RemoveAt(0); } while (removedCards.ContainsKey(card));
        // Records the dealt card so that cardInDeck and later deals treat it as gone.
        if (removedCards.ContainsKey(card) == false)
            removedCards.Add(card, 1);
        return card;
    }

    public static string longNameFromRank(int rank)
    {
        switch (rank)
        {
            case 2:
                return "Two";
            case 3:
                return "Three";
            case 4:
                return "Four";
            case 5:
                return "Five";
            case 6:
                return "Six";
            case 7:
                return "Seven";
            case 8:
                return "Eight";
            case 9:
                return "Nine";
            case 10:
                return "Ten";
            case 11:
                return "Jack";
            case 12:
                return "Queen";
            case 13:
                return "King";
            case 14:
                return "Ace";
        }
        return (char)('0' + rank) + "";
    }
    public static string pluralCardNameFromRank(int rank)
    {
        switch (rank)
        {
            case 2:
                return "Twos";
            case 3:
                return "Threes";
            case 4:
                return "Fours";
            case 5:
                return "Fives";
            case 6:
                return "Sixes";
            case 7:
                return "Sevens";
            case 8:
                return "Eights";
            case 9:
                return "Nines";
            case 10:
                return "Tens";
            case 11:
                return "Jacks";
            case 12:
                return "Queens";
            case 13:
                return "Kings";
            case 14:
                return "Aces";
        }
        return (char)('0' + rank) + "";
    }
}
