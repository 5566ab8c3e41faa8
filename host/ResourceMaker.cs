// Makes the data files in Resources/ (run once: Host --make-resources). The hole-card odds come
// from the game's own Statistics.simulateOdds and the keyboard's prediction table from the game's
// own English messages; the bots' network is in its plainest working form; the key icons are blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
            File.WriteAllBytes(Path.Combine(folder, "char_nodes_exp.bytes"), CharNodes(Path.Combine(folder, "..", "src")));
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

        /// <summary>How often each character follows a context, and the contexts one character longer.</summary>
        class CharCounts
        {
            public readonly int[] counts = new int[UnityCharNode.numChars];
            public readonly CharCounts[] children = new CharCounts[UnityCharNode.numChars];
            public CharCounts Child(int c) => children[c] ??= new CharCounts();
        }

        /// <summary>UnityCharNode's tree, after its 4-byte header: how often each character follows
        /// each preceding character and each pair of them, counted over the game's own English
        /// messages (the string literals in src/ with a space and a lower-case letter), lower-cased
        /// as Keyboard looks them up.</summary>
        static byte[] CharNodes(string src)
        {
            var root = new CharCounts();
            foreach (var file in Directory.GetFiles(src, "*.cs"))
                foreach (Match literal in Regex.Matches(File.ReadAllText(file), @"(?<![\\@])""((?:[^""\\\n]|\\.)*)"""))
                {
                    string text = Regex.Replace(literal.Groups[1].Value, @"\\.", " ").ToLowerInvariant();
                    if (!text.Contains(' ') || !Regex.IsMatch(text, "[a-z]")) continue;
                    // A message follows spaces, as nextCharExpectations pads the text before the caret;
                    // characters the table has no slot for count as spaces, as charMap takes them.
                    text = Regex.Replace("  " + text, "[^ -~]", " ");
                    for (int i = 2; i < text.Length; i++)
                    {
                        int c = UnityCharNode.charMap[text[i]], before = UnityCharNode.charMap[text[i - 1]];
                        root.counts[c]++;
                        root.Child(before).counts[c]++;
                        root.Child(before).Child(UnityCharNode.charMap[text[i - 2]]).counts[c]++;
                    }
                }
            var m = new Message();
            m.write4Bytes(1);
            WriteCharNode(m, root, 1);
            return m.returnBytes();
        }

        /// <summary>A node as UnityCharNode.readExpectationsFromMessage reads it. Each expectation is
        /// the character's share of what follows the node's context, times 255, the most a byte
        /// holds: a deeper node's smoothing is 0.6 of its parent's highest expectation, so a context
        /// that one character mostly follows stands out from it and an even one hardly does. The
        /// root gives every character at least 1, so each key can win where no deeper node is known.</summary>
        static void WriteCharNode(Message m, CharCounts node, int least)
        {
            int total = Math.Max(1, node.counts.Sum());
            var expectations = new List<(int c, int e)>();
            for (int c = 0; c < UnityCharNode.numChars; c++)
            {
                int e = Math.Max(least, (int)Math.Round(255.0 * node.counts[c] / total));
                if (e > 0) expectations.Add((c, e));
            }
            m.writeByte(expectations.Count);
            foreach (var (c, e) in expectations) { m.writeByte(c); m.writeByte(e); }
            var children = new List<int>();
            for (int c = 0; c < UnityCharNode.numChars; c++) if (node.children[c] != null) children.Add(c);
            m.writeByte(children.Count);
            foreach (int c in children) m.writeByte(c);
            foreach (int c in children) WriteCharNode(m, node.children[c], 0);
        }

        /// <summary>Statistics.loadHoleCardOdds' layout: for each pair of deck cards j &lt; k, in that
        /// order, the pair's index (Statistics.Init numbers the pairs in the same order) and both odds
        /// times 10000.</summary>
        static byte[] HoleCardOdds(int opponents)
        {
            var m = new Message();
            int index = 0;
            for (int j = 0; j < Deck.deck.Length; j++)
                for (int k = j + 1; k < Deck.deck.Length; k++)
                {
                    int[] hole = { Deck.deck[j], Deck.deck[k] };
                    var odds = Statistics.simulateOdds(hole, new int[5], opponents);
                    m.write4Bytes(index++);
                    m.write4Bytes((int)Math.Round(odds.x * 10000));
                    m.write4Bytes((int)Math.Round(odds.y * 10000));
                }
            return m.returnBytes();
        }
    }
}
