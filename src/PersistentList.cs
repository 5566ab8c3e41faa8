/*
 * Saves and loads a string list at persistentDataPath/list_ plus keyName, stored through Message
 * as a 4-byte count followed by each string. A missing file loads as an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersistentList {

	public static List<string> ReturnList(string keyName) {
		byte [] data = FileUtil.ReadFileBytes(Application.persistentDataPath + "/list_" + keyName);
		if (data == null) return new List<string>();
		
		Message m = new Message(data);
		int count = m.read4Bytes();
		
		List<string> strings = new List<string>();
		for (var i = 0; i < count; i++) {
			strings.Add(m.readString());
		}
		
		return strings;
	}
	
	public static void SaveList(string keyName, List<string> strings) {
		Message m = new Message();
		m.write4Bytes(strings.Count);
		for (var i = 0; i < strings.Count; i++) {
			m.writeString(strings[i]);
		}
		
		FileUtil.WriteFileBytes(Application.persistentDataPath + "/list_" + keyName, m.returnBytes());
	}

}
