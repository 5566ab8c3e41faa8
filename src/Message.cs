/*
 * Builds and parses a byte message. Integers are big-endian in 1, 2, 3, 4 or 8 bytes, floats are
 * stored as whole ten-thousandths, strings carry a 3-byte length and a UTF-8 body, and byte arrays
 * carry a 4-byte length. One index serves both writing and reading, and maxIndex records the
 * furthest byte written, which sets the length returnBytes trims to. The write buffer starts at
 * 1024 bytes and doubles as needed.
 */
using System;
using System.Text;

public class Message
  {
  public int index;
  public byte[] buffer;
  /// <summary>
  /// False on a message being written, so its first read restarts the index at zero. True for a
  /// message built from received bytes.
  /// </summary>
  private bool alreadyAtIndexZero;
  public int maxIndex;
  
  public Message ()
    {
    buffer = new byte [1024];
    maxIndex = index = 0;
    }
  
  public Message (byte[] buffer)
    {
    // Wraps the given array as it is, with the index at zero and maxIndex at the array's length.
    this.buffer = buffer;
    maxIndex = buffer.Length;
    alreadyAtIndexZero = true;
    }
  
  public byte[] returnBytes ()
    {
    byte[] trimmedBuffer = new byte [maxIndex];
    Array.Copy (buffer, trimmedBuffer, trimmedBuffer.Length);
    return trimmedBuffer;
    }
  
  /// <summary>
  /// True only when more than size bytes remain past the index.
  /// </summary>
  public bool available (int size)
    {
    return buffer.Length - index > size;
    }
  
  public void checkSpace (int size)
    {
    //is size less than remaining space
    if (buffer.Length - index > size)
      return;
    
    //make a new bigger buffer, double every resize
    int requiredBufferSize = buffer.Length + size;
    // E.g. a 1024-byte buffer, index 1020 and size 10: 4 bytes are not enough, so the length
    // doubles to 2048, which covers 1034.
    int newBufferLength = buffer.Length;
    
    while (newBufferLength < requiredBufferSize)
      newBufferLength *= 2;
    
    byte[] newBuffer = new byte [newBufferLength];
    Array.Copy (buffer, newBuffer, buffer.Length);
    buffer = newBuffer;
    }
  
  public void writeBoolean (bool b)
    {
    int value = (b ? 1 : 0);
    writeByte (value);
    }
  
  public void writeByte (int b)
    {
    checkSpace (1);
    // Only the low 8 bits are kept, so 256 is written as 0.
    buffer [index++] = (byte)(b & 0xFF);
    if (index > maxIndex)
      maxIndex = index;
    }
  
  public void write2Bytes (int n)
    {
    checkSpace (2);
    // High byte first: e.g. 0x1234 is written as 0x12, then 0x34.
    buffer [index++] = (byte)((n >> 8) & 0xFF);
    buffer [index++] = (byte)(n & 0xFF);
    if (index > maxIndex)
      maxIndex = index;
    }
  
  public void write3Bytes (int n)
    {
    checkSpace (3);
    buffer [index++] = (byte)((n >> 16) & 0xFF);
    buffer [index++] = (byte)((n >> 8) & 0xFF);
    buffer [index++] = (byte)(n & 0xFF);
    if (index > maxIndex)
      maxIndex = index;
    }
  
  public void write4Bytes (int n)
    {
    checkSpace (4);
    buffer [index++] = (byte)((n >> 24) & 0xFF);
    buffer [index++] = (byte)((n >> 16) & 0xFF);
    buffer [index++] = (byte)((n >> 8) & 0xFF);
    buffer [index++] = (byte)(n & 0xFF);
    if (index > maxIndex)
      maxIndex = index;
    }
  
  public void write8Bytes (long n)
    {
    checkSpace (8);
    buffer [index++] = (byte)((n >> 56) & 0xFF);
    buffer [index++] = (byte)((n >> 48) & 0xFF);
    buffer [index++] = (byte)((n >> 40) & 0xFF);
    buffer [index++] = (byte)((n >> 32) & 0xFF);
    buffer [index++] = (byte)((n >> 24) & 0xFF);
    buffer [index++] = (byte)((n >> 16) & 0xFF);
    buffer [index++] = (byte)((n >> 8) & 0xFF);
    buffer [index++] = (byte)(n & 0xFF);
    if (index > maxIndex)
      maxIndex = index;
    }
  
  public void writeFloat10000 (float n)
    {
    // The scaled value is truncated toward zero: e.g. 1.5 is stored as 15000, and 0.00019 as 1.
    write4Bytes ((int)(n * 10000));
    }

  public void writeString (string s)
    {
    if (s == null)
      s = "";
    
    byte[] buffer = Encoding.UTF8.GetBytes (s);
    // The length is the UTF-8 byte count, not the character count. A null string is sent as an
    // empty one.
    write3Bytes (buffer.Length);
    writeBytesWithoutLength (buffer);
    }

  public void writeBytes (byte[] bytes)
    {
    if (bytes.Length > 100000000)
      {
      Util.Log ("TRYING TO WRITE MORE THAN 1000000 BYTES TO A MESSAGE");
      return;
      }
    
    write4Bytes (bytes.Length);
    checkSpace (bytes.Length);
    Array.Copy (bytes, 0, buffer, index, bytes.Length);
    index += bytes.Length;
    
    if (index > maxIndex)
      maxIndex = index;
    }
  
  public void writeBytesWithoutLength (byte[] bytes)
    {
    checkSpace (bytes.Length);
    Array.Copy (bytes, 0, buffer, index, bytes.Length);
    index += bytes.Length;
    
    if (index > maxIndex)
      maxIndex = index;
    }

  public string readString ()
    {
    int length = read3Bytes ();
    byte[] bytes = readBytes (length); 
    
    return Encoding.UTF8.GetString (bytes, 0, length);
    }

  public byte[] readBytes ()
    {
    int length = read4Bytes ();
    byte[] bytes = new Byte [length];

    Array.Copy (buffer, index, bytes, 0, length);
    index += length;
    
    return bytes;
    }
  
  public byte[] readBytes (int length)
    {
    byte[] bytes = new Byte [length];
    Array.Copy (buffer, index, bytes, 0, length);
    index += length;
    
    return bytes;
    }
  
  public bool readBoolean ()
    {
    return readByte () == 1;
    }

  public int readByte ()
    {
    // Reading past the end of the buffer yields 0 rather than throwing.
    if (index >= buffer.Length)
      return 0;
    if (!alreadyAtIndexZero)
      {
      index = 0;
      alreadyAtIndexZero = true;
      }
    int value = buffer [index++];
    if (value < 0)
      value += 256;
    return value;
    }

  public int read2Bytes ()
    {
    int value1 = readByte ();
    int value0 = readByte ();
    return (value1 << 8) + value0;	
    }
  
  public int read3Bytes ()
    {
    int value2 = readByte ();
    int value1 = readByte ();
    int value0 = readByte ();
    return (value2 << 16) + (value1 << 8) + value0;	
    }

  public int read4Bytes ()
    {
    int value4 = readByte ();
    int value3 = readByte ();
    int value2 = readByte ();
    int value1 = readByte ();
    // E.g. bytes 0, 0, 1, 2 read back as 258.
    return (value4 << 24) + (value3 << 16) + (value2 << 8) + value1;	
    }

  public long read8Bytes ()
    {
    long value8 = readByte ();
    long value7 = readByte ();
    long value6 = readByte ();
    long value5 = readByte ();
    long value4 = readByte ();
    long value3 = readByte ();
    long value2 = readByte ();
    long value1 = readByte ();
    return (value8 << 56) + (value7 << 48) + (value6 << 40) + (value5 << 32) + (value4 << 24) + (value3 << 16) + (value2 << 8) + value1;	
    }
  
  public float readFloat10000 ()
    {
    // Undoes writeFloat10000: e.g. 15000 reads back as 1.5.
    return (float)read4Bytes () / 10000f;
    }
  
  public double readDouble ()
    {
    // The 8 bytes are taken as the bit pattern of an IEEE 754 double, not as a scaled integer.
    return BitConverter.Int64BitsToDouble (read8Bytes ());
    }
  
  public void moveIndexToEndOfMessage ()
    {
    // Skips any unread bytes so later writes append after the furthest byte written.
    index = maxIndex;
    }
  }
