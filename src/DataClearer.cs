/*
 * Resets the global, level, progress and research saves; each Clear writes its reset state to its
 * file.
 */
using Godot;


public class DataClearer : Node {
	public void ClearData() {
		GlobalData.Clear();
		LevelData.Clear();
		ProgressData.Clear();
		ResearchData.Clear();
	}
}
