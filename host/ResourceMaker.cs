// Makes the data files in Resources/ (run once: Host --make-resources). The hole-card odds come
// from the game's own Statistics.determineOdds0; the bots' network and the keyboard's prediction
// table are in their plainest working form; the keyboard's key icons are blank.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    static class ResourceMaker
    {
        public static void Make(string folder)
        {
            Directory.CreateDirectory(folder);
            foreach (var key in new[] { "key_shift_off", "key_shift_on", "key_delete", "key_numbers", "key_letters", "key_symbols", "key_emoji2", "key_return" })
                File.WriteAllBytes(Path.Combine(folder, key + ".png"), new Texture2D(1, 1).EncodeToPNG());
            File.WriteAllBytes(Path.Combine(folder, "population_10_best.bytes"), Population());
            File.WriteAllBytes(Path.Combine(folder, "char_nodes_exp.bytes"), CharNodes());
            HandRanking.init();
            for (int opponents = 1; opponents <= 5; opponents++)
            {
                File.WriteAllBytes(Path.Combine(folder, "hole_card_odds_" + opponents + ".bytes"), HoleCardOdds(opponents));
                Console.WriteLine("hole_card_odds_" + opponents + " done");
            }
        }

        static void WriteDouble(Message m, double d) => m.write8Bytes(BitConverter.DoubleToInt64Bits(d));

        /// <summary>One network, as PopulationNN.loadFromBytes reads it: two linear hidden units carry
        /// the win odds (input 0) and the price of a call against the pot (input 3); signal 0 goes on
        /// when the odds beat 0.25 plus half that price, signal 1 raises when they beat 0.7 plus a
        /// fifth of it.</summary>
        static byte[] Population()
        {
            const int inputs = 10, hidden = 2, outputs = 2;
            var m = new Message();
            m.write4Bytes(1); m.write4Bytes(inputs); m.write4Bytes(hidden); m.write4Bytes(outputs);
            m.write4Bytes(inputs); m.write4Bytes(hidden); m.write4Bytes(outputs);
            var ih = new double[inputs + 1, hidden];
            ih[0, 0] = 1;
            ih[3, 1] = 1;
            for (int i = 0; i <= inputs; i++)
                for (int h = 0; h < hidden; h++) WriteDouble(m, ih[i, h]);
            var ho = new double[,] { { 1, 1 }, { -0.5, -0.2 }, { -0.25, -0.7 } };
            for (int h = 0; h <= hidden; h++)
                for (int o = 0; o < outputs; o++) WriteDouble(m, ho[h, o]);
            m.writeByte(0); m.writeByte(0);
            WriteDouble(m, NN.MIN_RADIATION);
            m.write4Bytes(1);
            return m.returnBytes();
        }

        /// <summary>A root node that expects every character equally, after UnityCharNode's 4-byte header.</summary>
        static byte[] CharNodes()
        {
            var m = new Message();
            m.write4Bytes(1);
            m.writeByte(UnityCharNode.numChars);
            for (int i = 0; i < UnityCharNode.numChars; i++) { m.writeByte(i); m.writeByte(1); }
            m.writeByte(0);
            return m.returnBytes();
        }

        /// <summary>Statistics.loadHoleCardOdds' layout: for each pair of deck0 cards j &lt; k, in that
        /// order, the pair's index (Statistics.Init numbers the pairs in the same order) and both odds
        /// times 10000.</summary>
        static byte[] HoleCardOdds(int opponents)
        {
            var m = new Message();
            int index = 0;
            for (int j = 0; j < Deck.deck0.Length; j++)
                for (int k = j + 1; k < Deck.deck0.Length; k++)
                {
                    int[] hole = { Deck.deck0[j], Deck.deck0[k] };
                    var odds = Statistics.determineOdds0(hole, new int[5], opponents);
                    m.write4Bytes(index++);
                    m.write4Bytes((int)Math.Round(odds.x * 10000));
                    m.write4Bytes((int)Math.Round(odds.y * 10000));
                }
            return m.returnBytes();
        }
    }
}
