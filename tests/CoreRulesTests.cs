/*
 * Checks the rules that run without a scene by feeding known inputs and asserting exact outputs:
 * seven-card hand ranks and their names, kicker text, card encoding and dealing, the message byte
 * round trip, the bots' network arithmetic and the cache's eviction order. Best turns card names
 * into codes through Cards and ranks two hole cards against five board cards. The network test
 * builds its input bytes with WriteNetwork and WriteDouble, then loads them through PopulationNN.
 */
using System;
using Xunit;

// The game's own rules that need no scene: hand ranking, the card encoding, the wire format,
// the bots' network and the cache.
public class CoreRulesTests
{
    /// <summary>
    /// Each two-character name goes through Deck.encodeCard, so an unknown name becomes 0, as
    /// CardsEncodeRankAndSuit expects.
    /// </summary>
    static int[] Cards(params string[] names) => Array.ConvertAll(names, Deck.encodeCard);

    static int Best(string h1, string h2, string b1, string b2, string b3, string b4, string b5)
    {
        // init runs before every ranking so that any test can run first, alone or in any order.
        HandRanking.init();
        return HandRanking.findBestHandRank(Cards(h1, h2), Cards(b1, b2, b3, b4, b5));
    }

    [Fact]
    public void EachCategoryBeatsTheOneBelowAndIsNamed()
    {
        // The hands are listed weakest to strongest, so the order of this list is part of what is
        // tested.
        var hands = new (int rank, string name)[]
        {
            (Best("2c", "7d", "9h", "Js", "Kc", "4d", "5h"), "the High Card, King"),
            (Best("9c", "9d", "2h", "Js", "Kc", "4d", "5h"), "A Pair of Nines"),
            (Best("9c", "9d", "2h", "2s", "Kc", "4d", "5h"), "Two Pair, Nines and Twos"),
            (Best("9c", "9d", "9h", "2s", "Kc", "4d", "5h"), "Three Nines"),
            (Best("6c", "7d", "8h", "9s", "Tc", "2d", "2h"), "a Straight, Ten high"),
            (Best("2h", "7h", "9h", "Jh", "Kh", "4d", "5c"), "a Flush, King high"),
            (Best("9c", "9d", "9h", "2s", "2c", "4d", "5h"), "a Full House, Nines over Twos"),
            (Best("9c", "9d", "9h", "9s", "Kc", "4d", "5h"), "Four Nines"),
            (Best("5h", "6h", "7h", "8h", "9h", "2d", "2c"), "a Straight Flush, Nine high"),
            (Best("Th", "Jh", "Qh", "Kh", "Ah", "2d", "2c"), "a Royal Flush"),
        };
        // Every hand's name is checked, and each hand after the first must rank strictly above the
        // one before it: ten hands give nine comparisons.
        for (int i = 0; i < hands.Length; i++)
        {
            Assert.Equal(hands[i].name, HandRanking.getRankName(hands[i].rank));
            if (i > 0) Assert.True(hands[i].rank > hands[i - 1].rank, hands[i].name + " must beat " + hands[i - 1].name);
        }
    }

    [Fact]
    public void KickersDecideBetweenEqualHands()
    {
        // Both hands pair aces with the board A 7 5 3 2, so only the second hole card, King or
        // Queen, separates them.
        int kingKicker = Best("Ac", "Kd", "Ah", "7s", "5c", "3d", "2h");
        int queenKicker = Best("As", "Qd", "Ah", "7s", "5c", "3d", "2h");
        Assert.True(kingKicker > queenKicker);
        // The kicker line starts with a newline and names the winner's kicker. Equal ranks give an
        // empty string.
        Assert.Equal("\nKing Kicker", HandRanking.KickerString(kingKicker, queenKicker));
        Assert.Equal("", HandRanking.KickerString(kingKicker, kingKicker));
        // Different hands need no kicker line.
        Assert.Equal("", HandRanking.KickerString(kingKicker, Best("2c", "7d", "9h", "Js", "Kc", "4d", "5h")));
    }

    [Fact]
    public void TheAceLowStraightIsTheLowestStraight()
    {
        // A-2-3-4-5 counts the ace low and is named Five high. Swapping the ace for a 6 gives 2-6,
        // which must rank higher, and three aces must rank below the wheel.
        int wheel = Best("Ac", "2d", "3h", "4s", "5c", "9d", "Jh");
        int sixHigh = Best("6c", "2d", "3h", "4s", "5c", "9d", "Jh");
        Assert.Equal("a Straight, Five high", HandRanking.getRankName(wheel));
        Assert.True(sixHigh > wheel);
        Assert.True(wheel > Best("Ac", "Ad", "Ah", "4s", "5c", "9d", "Jh"));
    }

    [Fact]
    public void CardsEncodeRankAndSuit()
    {
        int aceOfSpades = Deck.encodeCard("As");
        // An ace has rank 14 and spades has suit 3.
        Assert.Equal(14, Deck.returnCardRank(aceOfSpades));
        Assert.Equal(3, Deck.returnSuit(aceOfSpades));
        Assert.Equal("As", Deck.fullCardName(aceOfSpades));
        // A lower-case rank letter is accepted and printed back in upper case.
        Assert.Equal("Td", Deck.fullCardName(Deck.encodeCard("td")));
        // An unreadable name encodes to 0, and 0 prints as "--".
        Assert.Equal(0, Deck.encodeCard("XX"));
        Assert.Equal("--", Deck.fullCardName(0));
        // Deck.deck holds 52 distinct codes, and each one survives the trip to its name and back.
        Assert.Equal(52, new System.Collections.Generic.HashSet<int>(Deck.deck).Count);
        foreach (int card in Deck.deck) Assert.Equal(card, Deck.encodeCard(Deck.fullCardName(card)));

        // A card marked as removed (one already known on the table) is never dealt.
        var deck = new Deck();
        // Every card but the first is removed, so the only card left is the one that must be
        // drawn.
        for (int i = 1; i < 52; i++) deck.removeCard(Deck.deck[i]);
        Assert.Equal(Deck.deck[0], deck.removeRandomCard());
    }

    [Fact]
    public void MessagesReadBackWhatWasWritten()
    {
        var m = new Message();
        m.writeByte(200);
        m.write2Bytes(65000);
        m.write3Bytes(0x123456);
        m.write4Bytes(-5);
        m.write8Bytes(long.MinValue + 7);
        m.writeString("Amateur\nLeague Mid ¢");
        m.writeString(null);
        m.writeBytes(new byte[] { 1, 2, 3 });
        m.writeBoolean(true);
        m.writeFloat10000(0.5234f);

        // The reader walks the same bytes in the same order as the writes, so each read must match
        // its write in both order and width.
        var r = new Message(m.returnBytes());
        Assert.Equal(200, r.readByte());
        // 65000 needs the full unsigned range of two bytes, and 0x123456 needs all three.
        Assert.Equal(65000, r.read2Bytes());
        Assert.Equal(0x123456, r.read3Bytes());
        // -5 comes back from four bytes with its sign intact.
        Assert.Equal(-5, r.read4Bytes());
        Assert.Equal(long.MinValue + 7, r.read8Bytes());
        Assert.Equal("Amateur\nLeague Mid ¢", r.readString());
        // The null string written above reads back as empty.
        Assert.Equal("", r.readString());
        Assert.Equal(new byte[] { 1, 2, 3 }, r.readBytes());
        Assert.True(r.readBoolean());
        // The float is scaled by 10000, so it is compared to 4 decimal places.
        Assert.Equal(0.5234f, r.readFloat10000(), 4);
        // Past the end, single bytes read as zero but strings throw.
        Assert.Equal(0, r.read4Bytes());
        Assert.ThrowsAny<Exception>(() => new Message(new byte[] { 0, 0, 9 }).readString());
    }

    /// <summary>
    /// A double travels as its 64-bit pattern through write8Bytes.
    /// </summary>
    static void WriteDouble(Message m, double d) => m.write8Bytes(BitConverter.DoubleToInt64Bits(d));

    // One network: 2 inputs, 2 hidden units (linear and clamp-negatives), 1 output.
    static void WriteNetwork(Message m, double outputBias, int timesReproduced)
    {
        // Layer sizes come first. Each weight row then holds one weight per hidden unit, with the
        // inputs' rows before the bias row.
        m.write4Bytes(2); m.write4Bytes(2); m.write4Bytes(1);
        WriteDouble(m, 1); WriteDouble(m, -1);   // input 0 to hidden 0 and 1
        WriteDouble(m, 2); WriteDouble(m, 1);    // input 1
        WriteDouble(m, 0); WriteDouble(m, 0.5);  // bias row
        // Output weights 1 and 10 for hidden units 0 and 1, then the output bias.
        WriteDouble(m, 1); WriteDouble(m, 10); WriteDouble(m, outputBias);
        // One byte per hidden unit chooses its kind: unit 0 is linear and unit 1 clamps negatives.
        m.writeByte(0); m.writeByte(1);
        WriteDouble(m, 0.01);
        // timesReproduced decides whether this member counts in the population's group output.
        m.write4Bytes(timesReproduced);
    }

    [Fact]
    public void NetworksComputeFromTheirWeightsAndThePopulationAveragesTheProven()
    {
        var m = new Message();
        m.write4Bytes(2); m.write4Bytes(2); m.write4Bytes(2); m.write4Bytes(1);
        WriteNetwork(m, 0, 3);
        WriteNetwork(m, 100, 0);
        // The header is followed by two members: member 0 has output bias 0 and has reproduced 3
        // times, member 1 has bias 100 and has never reproduced.
        var pop = PopulationNN.loadFromBytes(m.returnBytes());

        // hidden0 = 1*1 + 2*2 + 0 = 5 (linear); hidden1 = -1 + 2 + 0.5 = 1.5 (kept, positive)
        Assert.Equal(5 + 15.0, pop.members[0].calculateOutput(new double[] { 1, 2 })[0], 9);
        // hidden1 = -3 + 0 + 0.5 < 0 is clamped to 0 by its rectifier.
        Assert.Equal(3.0, pop.members[0].calculateOutput(new double[] { 3, 0 })[0], 9);
        // Only the member that reproduced counts in the group output.
        Assert.Equal(20.0, pop.calculateGroupOutput(new double[] { 1, 2 })[0], 9);

        pop.members[0].timesReproduced = 0;
        // Once no member has reproduced, every member counts. Member 1 gives 5 + 15 + 100 = 120,
        // so the group output is (20 + 120) / 2 = 70.
        Assert.Equal((20.0 + 120.0) / 2, pop.calculateGroupOutput(new double[] { 1, 2 })[0], 9);
    }

    [Fact]
    public void TheCacheEvictsTheLeastRecentlyUsed()
    {
        // Capacity 2: a third distinct key evicts one entry.
        var lru = new LRU<string, int>(2);
        lru.Put("a", 1);
        lru.Put("b", 2);
        // Reading "a" makes it the most recent, so "c" evicts "b" rather than "a".
        Assert.True(lru.TryGetValue("a", out _));
        lru.Put("c", 3);
        Assert.False(lru.TryGetValue("b", out _));
        Assert.True(lru.TryGetValue("a", out int a) && a == 1);
        // Putting an existing key replaces its value and makes it recent, so "d" then evicts "c".
        lru.Put("a", 5);
        lru.Put("d", 4);
        Assert.False(lru.TryGetValue("c", out _));
        Assert.True(lru.TryGetValue("a", out a) && a == 5);
        // After "a" is removed, "d" is the only entry left.
        lru.Remove("a");
        Assert.False(lru.TryGetValue("a", out _));
        Assert.True(lru.TryGetValue("d", out _));

        // Emptied by Remove, the cache fills and evicts as a new one.
        lru.Remove("d");
        // "e" and "f" fill the emptied cache and "g" evicts "e", the oldest.
        lru.Put("e", 5);
        lru.Put("f", 6);
        lru.Put("g", 7);
        Assert.False(lru.TryGetValue("e", out _));
        Assert.True(lru.TryGetValue("f", out _) && lru.TryGetValue("g", out _));
    }
}
