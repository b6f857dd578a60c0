/*
 * Writes text lines to one file, replacing any existing file at that path; initFile must run
 * before any write, and closeFile after the last.
 */
using UnityEngine;
using System.IO;

public class GraphRecording {

	StreamWriter sw;

	public void initFile(string path, string name){
		sw = new StreamWriter(path+name,false);
	}

	public void writeToFile(string text){
		sw.WriteLine(text);

	}

	public void writeConsecutiveToFile(string[] text){
		string newEntry = string.Empty;
		for (int i = 0; i < text.Length; i++) {
			newEntry += text [i] + ",";
		}
		sw.WriteLine(newEntry);
	}

	public void closeFile(){
		sw.Close();
	}
}
