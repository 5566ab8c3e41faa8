/*
 * Predicts the next printable ASCII character from the characters before it using a tree of
 * contexts. The static tables map codes 32 to 126 onto indices 0 to 94 and back.
 * readExpectationsFromMessage fills the tree from a byte stream, each node holding per-character
 * counts and one child per preceding character. nextCharExpectations walks from the root back
 * through the input's last characters, keeping for each character the highest smoothed count seen
 * at any depth.
 */
using SimpleJSON;
using UnityEngine;

public class UnityCharNode {
	public static int numChars = 0;
	public static char[] chars = new char[95];
	/// <summary>
	/// Codes outside 32 to 126 keep 0, the index of the space character.
	/// </summary>
	public static int[] charMap = new int[256];
	static UnityCharNode() {
		int n = 0;
		for(int i=32;i<=126; i++) {
			chars[n]=(char)i;
			charMap[i]=n;
			n++;
		}
		numChars = n;
	}
	
	private UnityCharNode parent;
	private UnityCharNode[] children;
	private int[] loadedExpectations;
	
	public UnityCharNode(UnityCharNode parent) {
		this.parent = parent;
		children = new UnityCharNode[numChars];
	}

	/// <summary>
	/// Each deeper node gets 0.6 of this node's highest smoothed count as its smoothing. A last
	/// character above 255 sets every expectation to 1 and stops the walk.
	/// </summary>
	public void predictNextChar(double[] charExpectations, string input, double smoothing) {
		double highestExpectation = 0;
		for(int i=0;i<numChars;i++) {
			double e = loadedExpectations[i];
			e+=smoothing;
			if(e>highestExpectation) {
				highestExpectation=e;
			}
			if(e>charExpectations[i]) {
				charExpectations[i]=e;
			}
		}
		if(input.Length>0) {
			if(input[input.Length-1]>255) {
				for(int i=0;i<numChars;i++) {
					charExpectations[i]=1;
				}
			}else {
				int idx = charMap[(int)input[input.Length-1]];
				UnityCharNode node = children[idx];
				if(node!=null) {
					node.predictNextChar(charExpectations, input.Substring(0,input.Length-1), highestExpectation*.6);
				}
			}
		}
	}

	public double[] nextCharExpectations(string input, int endIndex) {
		double[] charExpectations = new double[numChars];
		string s = input.Substring(0,endIndex);
		// Left-pads with spaces to at least six characters.
		for(; s.Length<6;s=" "+s) {
			
		}

		predictNextChar(charExpectations,s,0);
		return charExpectations;
	}
	
	/// <summary>
	/// Returns 'X' when every expectation is zero; ties keep the lower index.
	/// </summary>
	public char predictNextChar(string input) {
		double[] expectations = nextCharExpectations(input, input.Length);
		char bestChar = 'X';
		double bestExpectation = 0;
		for(int i=0;i<numChars;i++) {
			if(expectations[i]>bestExpectation) {
				bestExpectation=expectations[i];
				bestChar=chars[i];
			}
		}
		
		return bestChar;
	}

	/// <summary>
	/// All children of a node are created before any is read, so the stream lists a node's child
	/// indices before their subtrees, in the same order.
	/// </summary>
	public void readExpectationsFromMessage(Message m) {
		int numExpectations = m.readByte();
		loadedExpectations = new int[numChars];
		for(int i=0;i<numExpectations;i++) {
			int charIndex = m.readByte();
			loadedExpectations[charIndex]=m.readByte();
		}
		int numChildren = m.readByte();
		if(numChildren>0) {
			int[] indices = new int[numChildren];
			for(int i=0;i<numChildren;i++) {
				int index = indices[i] = m.readByte();
				children[index]=new UnityCharNode(this);
			}
			for(int i=0;i<numChildren;i++) {
				int index = indices[i];
				children[index].readExpectationsFromMessage(m);
			}
		}
	}
	
	public void readExpectationsFromFile(string name) {
		Message m = Util.LoadResourceMessage(name);
		readExpectationsFromMessage (m);
	}
}
