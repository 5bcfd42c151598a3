/*
 * Plain serializable data classes that pair connection IDs with player names, per-player position,
 * rotation and score, or lists of these; they hold no logic, so whatever sends or reads them does
 * all the work.
 */
using System.Collections.Generic;

[System.Serializable]
public class CNN {
	public int connectionID;
	public string playerName;
}

[System.Serializable]
public class TransformInfo {
	/// <summary>
	/// Score is stored here as a float, while NetworkPlayerController keeps an int score.
	/// </summary>
	public int connectionID;
	//Position
	public float xPos = 0;
	public float yPos = 0;
	public float zPos = 0;
	//Rotation
	public float xRot = 0;
	public float yRot = 0;
	public float zRot = 0;
	//Score
	public float score = 0;
}

[System.Serializable]
public class AskPosition {
	//Flag object
}

[System.Serializable]
public class UpdateEveryoneElse {
	//For each player on the client, store their position and orientation
	public List<TransformInfo> playerTransforms; 
}

[System.Serializable]
public class Disconnect {
	public int connectionID;
}

[System.Serializable]
public class AskName {
	public int cnnId;
	public List<NameAndID> otherPlayers;
}

[System.Serializable]
public class Name {
	public string playerName;
}

[System.Serializable]
public class NameAndID {
	public int connectionID;
	public string playerName;
}
