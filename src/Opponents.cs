/*
 * Maps a single opponent index onto eight sprite and name categories, picks a random index whose
 * pool depends on Game.tableNum, and returns a small per-count skew triple. Start stores the
 * component in a static singleton, and every static method reads the arrays through it, so none of
 * them works before Start has run. An index is global: the categories follow each other in the
 * order cats, dogs, women, men, presidents, humanoids, aliens, energyBeings. RandomOpponentIndex
 * produces such an index, and ReturnSprite and ReturnName turn it back into a category entry by
 * subtracting category lengths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

public class Opponents : MonoBehaviour
{

/// <summary>
/// The sprite arrays fix the global index layout. For example, with 4 cats and 5 dogs, indexes 0 to
/// 3 are cats, 4 to 8 are dogs and women start at 9.
/// </summary>
public Sprite[] cats;
public Sprite[] dogs;
public Sprite[] women;
public Sprite[] men;
public Sprite[] presidents;
public Sprite[] humanoids;
public Sprite[] aliens;
public Sprite[] energyBeings;


/// <summary>
/// ReturnName walks these arrays in the same category order as ReturnSprite, so an index gives the
/// name that matches its sprite only when each name array is as long as its sprite array.
/// </summary>
public string[] catNames;
public string[] dogNames;
public string[] menNames;
public string[] womenNames;
public string[] presidentNames;
public string[] humanoidNames;
public string[] alienNames;
public string[] energyBeingNames;

public static Opponents singleton;
/// <summary>
/// Total of all eight sprite array lengths, set once in Start.
/// </summary>
public static int numOpponents;

void Start()
{
	singleton = this;

	numOpponents = cats.Length + dogs.Length + men.Length + women.Length + presidents.Length;
	numOpponents += humanoids.Length + aliens.Length + energyBeings.Length;

	Util.Log("NUM OPPONENTS: " + numOpponents);
}

/// <summary>
/// Builds a list of global indexes for the current table and picks one entry at random. An index
/// added more than once is proportionally more likely to be chosen. Tables 0 to 7 each have a
/// branch.
/// </summary>
public static int RandomOpponentIndex()
{
	if (Game.tableNum == 0)
	{
		// nextDouble is used as a fraction below 1 so that the product stays inside the array. For
		// example, 0.99 * 6 cats truncates to index 5.
		return (int) (Game.random.nextDouble() * singleton.cats.Length);
	}

	if (Game.tableNum == 1)
	{
		List<int> choices = new List<int>();

		// Subtracting 1 makes the offsets below 1-based within the men category. For example, with
		// 4 cats, 5 dogs and 10 women, accum is 18, so accum + 1 is 19, the first man.
		int accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length - 1;		// men

		// Each listed man is added three times, so each is three times as likely as a single dog,
		// which is added once below.
		for (int i=0; i<3; i++)
		{
			choices.Add(accum + 1);
			choices.Add(accum + 3);
			choices.Add(accum + 8);
			choices.Add(accum + 10);
			choices.Add(accum + 12);
			choices.Add(accum + 15);
		}

		accum = singleton.cats.Length;

		for (int i=0; i<singleton.dogs.Length; i++)
		{
			choices.Add(accum + i);
		}

		// The same truncation used for table 0 keeps r between 0 and choices.Count - 1.
		int r = (int) (Game.random.nextDouble() * choices.Count);
		return choices[r];

	}


	if (Game.tableNum == 2)
	{
		List<int> choices = new List<int>();

		// As for table 1, the -1 makes the offsets 1-based, here within the women category. The
		// eight listed women are added three times each and every man once.
		int accum = singleton.cats.Length + singleton.dogs.Length - 1;		// women

		for (int i=0; i<3; i++)
		{
			choices.Add(accum + 3);
			choices.Add(accum + 5);
			choices.Add(accum + 6);
			choices.Add(accum + 8);
			choices.Add(accum + 9);
			choices.Add(accum + 14);
			choices.Add(accum + 16);
			choices.Add(accum + 21);
		}

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length;

		for (int i=0; i<singleton.men.Length; i++)
		{
			choices.Add(accum + i);
		}

		int r = (int) (Game.random.nextDouble() * choices.Count);
		return choices[r];

	}

	if (Game.tableNum == 3)
	{
		List<int> choices = new List<int>();

		// Tables 3 and 4 give equal weight to every entry in the listed categories.
		int accum = singleton.cats.Length + singleton.dogs.Length;

		for (int i=0; i<singleton.women.Length; i++)		// women
		{
			choices.Add(accum + i);
		}

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length;

		for (int i=0; i<singleton.men.Length; i++)		// men
		{
			choices.Add(accum + i);
		}

		int r = (int) (Game.random.nextDouble() * choices.Count);
		return (choices[r]);
	}

	if (Game.tableNum == 4)
	{
		List<int> choices = new List<int>();

		int accum = singleton.cats.Length + singleton.dogs.Length;

		for (int i=0; i<singleton.women.Length; i++)		// women
		{
			choices.Add(accum + i);
		}

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length;

		for (int i=0; i<singleton.men.Length; i++)		// men
		{
			choices.Add(accum + i);
		}

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length + singleton.men.Length;

		for (int i=0; i<singleton.presidents.Length; i++)		// presidents
		{
			choices.Add(accum + i);
		}

		int r = (int) (Game.random.nextDouble() * choices.Count);
		return (choices[r]);
	}

	if (Game.tableNum == 5)
	{
		List<int> choices = new List<int>();

		// Table 5 adds 13 listed women, 9 listed men and 2 listed presidents once each, using the
		// same 1-based offsets.
		int accum = singleton.cats.Length + singleton.dogs.Length - 1;		// women

		choices.Add(accum + 1);
		choices.Add(accum + 2);
		choices.Add(accum + 4);
		choices.Add(accum + 7);
		choices.Add(accum + 10);
		choices.Add(accum + 11);
		choices.Add(accum + 12);
		choices.Add(accum + 13);
		choices.Add(accum + 15);
		choices.Add(accum + 17);
		choices.Add(accum + 18);
		choices.Add(accum + 19);
		choices.Add(accum + 20);

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length - 1;		// men

		choices.Add(accum + 2);
		choices.Add(accum + 4);
		choices.Add(accum + 5);
		choices.Add(accum + 6);
		choices.Add(accum + 7);
		choices.Add(accum + 9);
		choices.Add(accum + 11);
		choices.Add(accum + 13);
		choices.Add(accum + 14);

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length + singleton.men.Length - 1;		// presidents

		choices.Add(accum + 2);
		choices.Add(accum + 8);

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length + singleton.men.Length + singleton.presidents.Length;

		// Each humanoid is added seven times, so humanoids are seven times as likely as any single
		// listed person.
		for (int j=0; j<7; j++)
		{
			for (int i=0; i<singleton.humanoids.Length; i++)		// humanoids
			{
				choices.Add(accum + i);
			}
		}

		int r = (int) (Game.random.nextDouble() * choices.Count);
		return (choices[r]);
	}

	if (Game.tableNum == 6)
	{
		List<int> choices = new List<int>();

		int accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length + singleton.men.Length + singleton.presidents.Length;

		for (int i=0; i<singleton.humanoids.Length; i++)		// humanoids
		{
			choices.Add(accum + i);
		}

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length + singleton.men.Length + singleton.presidents.Length + singleton.humanoids.Length;

		for (int i=0; i<singleton.aliens.Length; i++)		// aliens
		{
			choices.Add(accum + i);
		}

		int r = (int) (Game.random.nextDouble() * choices.Count);
		return (choices[r]);
	}

	if (Game.tableNum == 7)
	{
		List<int> choices = new List<int>();

		int accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length + singleton.men.Length + singleton.presidents.Length + singleton.humanoids.Length;

		for (int i=0; i<singleton.aliens.Length; i++)		// aliens
		{
			choices.Add(accum + i);
		}

		accum = singleton.cats.Length + singleton.dogs.Length + singleton.women.Length + singleton.men.Length + singleton.presidents.Length + singleton.humanoids.Length + singleton.aliens.Length;

		for (int i=0; i<singleton.energyBeings.Length; i++)		// energy beings
		{
			choices.Add(accum + i);
		}

		int r = (int) (Game.random.nextDouble() * choices.Count);
		return choices[r];
	}

	// Any other tableNum returns 100.
	return 100;
}

/// <summary>
/// Subtracts each category length in turn until the remaining index falls inside a category. For
/// example, with 4 cats and 5 dogs, index 6 becomes 2 after the cats and returns dogs[2]. An index
/// that gets past the aliens is used on energyBeings with no further check.
/// </summary>
public static Sprite ReturnSprite(int index)
{
	if (index < singleton.cats.Length)
	{
		return singleton.cats[index];
	}

	index -= singleton.cats.Length;

	if (index < singleton.dogs.Length)
	{
		return (singleton.dogs[index]);
	}

	index -= singleton.dogs.Length;

	if (index < singleton.women.Length)
	{
		return (singleton.women[index]);
	}

	index -= singleton.women.Length;

	if (index < singleton.men.Length)
	{
		return (singleton.men[index]);
	}

	index -= singleton.men.Length;

	if (index < singleton.presidents.Length)
	{
		return (singleton.presidents[index]);
	}

	index -= singleton.presidents.Length;

	if (index < singleton.humanoids.Length)
	{
		return (singleton.humanoids[index]);
	}

	index -= singleton.humanoids.Length;

	if (index < singleton.aliens.Length)
	{
		return singleton.aliens[index];
	}

	index -= singleton.aliens.Length;

	return singleton.energyBeings[index];
}

/// <summary>
/// Resolves the index in the same way as ReturnSprite, but subtracts the lengths of the name
/// arrays.
/// </summary>
public static string ReturnName(int index)
{
	if (index < singleton.catNames.Length)
	{
		return singleton.catNames[index];
	}

	index -= singleton.catNames.Length;

	if (index < singleton.dogNames.Length)
	{
		return singleton.dogNames[index];
	}

	index -= singleton.dogNames.Length;

	if (index < singleton.womenNames.Length)
	{
		return singleton.womenNames[index];
	}

	index -= singleton.womenNames.Length;

	if (index < singleton.menNames.Length)
	{
		return singleton.menNames[index];
	}

	index -= singleton.menNames.Length;

	if (index < singleton.presidentNames.Length)
	{
		return singleton.presidentNames[index];
	}

	index -= singleton.presidentNames.Length;

	if (index < singleton.humanoidNames.Length)
	{
		return singleton.humanoidNames[index];
	}

	index -= singleton.humanoidNames.Length;

	if (index < singleton.alienNames.Length)
	{
		return singleton.alienNames[index];
	}

	index -= singleton.alienNames.Length;

	return singleton.energyBeingNames[index];
}

/// <summary>
/// Treats n as a three-digit base-5 counter and uses the digits to pick one value each from a, b
/// and c.
/// </summary>
public static float[] aiSkew(int n)
{
	float[] a = new float[5];
	a[0] = 0;
	a[1] = 0.05f;
	a[2] = 0.1f;
	a[3] = 0.15f;
	a[4] = 0.2f;

	float[] b = new float[5];
	b[0] = 0;
	b[1] = -0.07f;
	b[2] = 0.07f;
	b[3] = 0.14f;
	b[4] = 0.21f;

	float[] c = new float[5];
	c[0] = 0;
	c[1] = 0.04f;
	c[2] = 0.08f;
	c[3] = 0.12f;
	c[4] = 0.16f;

	int[] d = new int[3];
	d[0] = 0;
	d[1] = 0;
	d[2] = 0;

	// Each step adds one to the lowest digit and carries at 5. For example, n = 27 ends with d =
	// {1, 0, 2}, so the result is {0.05, 0, 0.08}.
	for (int j=0; j<n; j++)
	{
		d[2]++;

		if (d[2] == 5)
		{
			d[2] = 0;
			d[1]++;
		}

		if (d[1] == 5)
		{
			d[1] = 0;
			d[0]++;
		}
	}

	float[] result = new float[3];
	// d[0] is never reset, so the modulo wraps it. From n = 125 on, the first value starts over at
	// a[0].
	result[0] = a[d[0] % 5];
	result[1] = b[d[1] % 5];
	result[2] = c[d[2] % 5];

	return result;
}

}
