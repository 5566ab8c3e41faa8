/// <summary>
/// Compresses bytes by byte-pair substitution. A dictionary of the most frequent adjacent byte
/// pairs is built, then a left-to-right scan replaces each pair found in it with its one-byte
/// index. Flag bits record which output bytes are indices and which are literals. fold runs three
/// substitution passes and unfold runs three inverse passes.
/// </summary>
public class Origami
{
	
	/// <summary>
	/// Counts every overlapping pair as a 16-bit value, then makes 256 picks of the highest count,
	/// taking the lower pair value on ties and zeroing each count once picked. keep maps a pair
	/// value to its dictionary index, or -1 if never picked. The dictionary gets two bytes per
	/// pick.
	/// </summary>
	public static int[] createBestPairDictionary(byte[] bytes, Message dictionary) {
		int [] count = new int[65536];
		
		for (var i = 0; i < bytes.Length - 1; i++) {
			
			int one = bytes[i];
			if (one < 0) one = one + 256;
			int two = bytes[i+1];
			if (two < 0) two = two + 256;
			
			int val = (one << 8) + two;
			count[val]++;
		}
		
		int [] keep = new int[65536];
		for (var i = 0; i < 65536; i++) keep[i] = -1;
		
		for (var i = 0; i < 256; i++) {
			int biggest = -1;
			int biggestPos = -1;
			
			for (var j = 0; j < 65536; j++) {
				if (count[j] > biggest) {
					biggest = count[j];
					biggestPos = j;
				}
			}
			
			if (biggestPos == -1) break;
			
			keep[biggestPos] = i;
			count[biggestPos] = 0;
			
			int firstByte = biggestPos >> 8;
			int secondByte = biggestPos & 255;
			dictionary.writeByte(firstByte);
			dictionary.writeByte(secondByte);
		}
		
		return keep;
	}
	
	public static byte[] pairSubstitute(byte[] bytes) {
		
		Message dictionary = new Message();
		Message flagMessage = new Message();
		Message restOfFile = new Message();
		
		int [] keep = createBestPairDictionary(bytes, dictionary);
		
		int flagByte = 0;
		int flagCounter = 0;
		
		int i = 0;
		while (i < bytes.Length - 1) {
			int one = bytes[i];
			if (one < 0) one = one + 256;
			int two = bytes[i + 1];
			if (two < 0) two = two + 256;
			
			int val = (one << 8) + two;
			
			int found = keep[val];
			// Flag bits fill from the lowest bit: 0 for a dictionary index, 1 for a literal. For
			// example, A B A B C with AB at index 0 gives 0, 0, then the literal C, with flag byte
			// 4.
			if (found != -1) {
				i += 2;
				restOfFile.writeByte(found);
				flagByte = (flagByte + (0 << flagCounter));
				flagCounter++;
			} else {
				i += 1;
				restOfFile.writeByte(one);
				flagByte = (flagByte + (1 << flagCounter));
				flagCounter++;
			}
			
			if (flagCounter == 8) {
				flagMessage.writeByte(flagByte);
				flagByte = 0;
				flagCounter = 0;
			}
		}
		
		if (i == bytes.Length - 1) {
			int lastByte = bytes[i];
			if (lastByte < 0) lastByte = lastByte + 256;
			restOfFile.writeByte(lastByte);
		}
		
		// This closing 1 bit also flags a trailing unpaired byte as a literal.
		flagByte = (flagByte + (1 << flagCounter));
		flagMessage.writeByte(flagByte);
		
		// Reassemble
		Message returnMessage = new Message();
		returnMessage.writeBytes(dictionary.returnBytes());
		returnMessage.writeBytes(flagMessage.returnBytes());
		returnMessage.writeBytes(restOfFile.returnBytes());
		
		return returnMessage.returnBytes();
	}
	
	public static byte[] pairSubstituteInverse(byte[] bytes) {
		
		Message mainInput = new Message(bytes);
		
		Message dictionary = new Message(mainInput.readBytes());
		Message flagMessage = new Message(mainInput.readBytes());
		Message restOfFile = new Message(mainInput.readBytes());
		
		byte[] dictionaryBytes = dictionary.returnBytes();
		byte[] restOfFileBytes = restOfFile.returnBytes();
		
		int flagByte = flagMessage.readByte();
		int counter = 0;
		
		Message output = new Message();
		
		for (var i = 0; i < restOfFileBytes.Length; i++) {
			int single = restOfFile.readByte();
			if (single < 0) single = single + 256;
			
			// A 1 bit means the byte is a literal. Otherwise the byte expands to dictionary bytes
			// single*2 and single*2+1. A new flag byte is read after every eight bits while any
			// remain.
			if (((flagByte >> counter) & 1) == 1) {
				output.writeByte(single);
			} else {
				int first = dictionaryBytes[single * 2];
				int second = dictionaryBytes[single * 2 + 1];
				output.writeByte(first);
				output.writeByte(second);
			}
			
			counter++;
			if (counter == 8 && flagMessage.index < flagMessage.buffer.Length) {
				flagByte = flagMessage.readByte();
				counter = 0;
			}
		}
		
		return output.returnBytes();
	}
	
	public static byte[] fold(byte[] bytes) {
		for (var i = 0; i < 3; i++) bytes = pairSubstitute(bytes);
		return bytes;
	}
	
	public static byte[] unfold(byte[] bytes) {
		for (var i = 0; i < 3; i++) bytes = pairSubstituteInverse(bytes);
		return bytes;
	}

}
