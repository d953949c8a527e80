/*
 * Records the instance IDs of every loaded Unity object, then later writes a text file listing the
 * objects that appeared since that snapshot. Call SnapshotReferenceMemoryState first; with an
 * empty list, every loaded object is reported as new.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class MemoryTracker
{
	public static List<int> m_IDlist = new List<int>();
	/// <summary>
	/// Numbers the report files within a run, starting at MemStats_00.txt, then MemStats_01.txt,
	/// and so on.
	/// </summary>
	static int FileNumber = 0;

    public static void SnapshotReferenceMemoryState()
    {
		Object[] objectList = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object)) as Object[];
		// Clearing makes each snapshot replace the previous one instead of adding to it.
		m_IDlist.Clear();
		foreach(Object go in objectList) {
			m_IDlist.Add(go.GetInstanceID());
		}
    }

    public static void CompareMemoryStateToSnapshot()
    {
		StreamWriter writer = File.CreateText("MemStats_"+string.Format("{0:00}", FileNumber)+".txt");
		FileNumber++;
		
		writer.WriteLine("##################################################################");
		writer.WriteLine("Added "+m_IDlist.Count+" objects InstanceID");
		writer.WriteLine("##################################################################");
		writer.WriteLine("MemoryDump :");
		
		Object[] objectList = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object)) as Object[];
		
		writer.WriteLine("New objects in memory :");
		foreach(Object go in objectList) {
			// List.Contains scans linearly, so a compare costs the snapshot size times the current
			// object count.
			if(!m_IDlist.Contains(go.GetInstanceID())) {
				writer.WriteLine(" - "+ go.GetType().ToString() + " [" + go.GetInstanceID() + "]" + " --> " + go.name);
			}
		}
		
		writer.Close();
    }
}
