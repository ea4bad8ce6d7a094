using System.Collections.Generic;

/** A class for storing serialized line info.*/
[System.Serializable]
public class LinesWrapper
{
	/** A list of integers indexing the symbol position of each line.*/
	public List<int> positions = null;
}
