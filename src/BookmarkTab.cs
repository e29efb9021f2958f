using UnityEngine;

/// <summary>
/// One set tab of a garage rack: the set number it jumps to and the Animator that shows it as the
/// active or inactive tab.
/// </summary>
public class BookmarkTab
{
	/// The set (theme) number of the items the tab points at, not the tab's position in the list.
	public int index;
	public bool active;
	public Animator animator;

	public BookmarkTab(int index, bool active, Animator animator)
	{
		this.index = index;
		this.active = active;
		this.animator = animator;
	}
}
