/// <summary>
/// The race's debug overlay. StartScript makes one per race for its cars; nothing in the scripts
/// draws with it, so it holds nothing.
/// </summary>
public class DebugGui {
	public DebugGui(int carsNo) {
	}
}
