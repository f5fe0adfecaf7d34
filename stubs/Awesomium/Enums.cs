// Stand-in for the browser engine (Awesomium.Mono): its enumerations.
using System;

namespace Awesomium.Mono
{
	/// <summary>
	/// How much the engine logs.
	/// </summary>
	public enum LogLevel
	{
		None,
		Normal,
		Verbose,
	}

	/// <summary>
	/// A mouse button.
	/// </summary>
	public enum MouseButton
	{
		Left,
		Middle,
		Right,
	}

	/// <summary>
	/// How the URL filters of a view are applied.
	/// </summary>
	public enum URLFilteringMode
	{
		None,
		Blacklist,
		Whitelist,
	}

	/// <summary>
	/// The navigation information a view shows.
	/// </summary>
	public enum NavigationInfo
	{
		None,
		Normal,
		Verbose,
	}

	/// <summary>
	/// Keyboard modifiers of a key event.
	/// </summary>
	[Flags]
	public enum WebKeyModifiers
	{
		None = 0,
		ShiftKey = 1,
		ControlKey = 2,
		AltKey = 4,
		MetaKey = 8,
		IsKeypad = 16,
		IsAutorepeat = 32,
	}

	/// <summary>
	/// The kind of a key event.
	/// </summary>
	public enum WebKeyType
	{
		KeyDown,
		KeyUp,
		Char,
	}

	/// <summary>
	/// A virtual key code.
	/// </summary>
	public enum VirtualKey
	{
		Unknown = 0,
	}

	/// <summary>
	/// The type of a JavaScript value.
	/// </summary>
	public enum JSValueType
	{
		Null,
		Boolean,
		Integer,
		Double,
		String,
		Object,
		Array,
	}

	/// <summary>
	/// The editing commands available where a context menu opens.
	/// </summary>
	[Flags]
	public enum EditFlags
	{
		None = 0,
		CanUndo = 1,
		CanRedo = 2,
		CanCut = 4,
		CanCopy = 8,
		CanPaste = 16,
		CanDelete = 32,
		CanSelectAll = 64,
	}

	/// <summary>
	/// The kind of media where a context menu opens.
	/// </summary>
	public enum MediaType
	{
		None,
		Image,
		Video,
		Audio,
	}

	/// <summary>
	/// What a JavaScript dialog shows.
	/// </summary>
	[Flags]
	public enum JSDialogFlags
	{
		None = 0,
		HasOKButton = 1,
		HasCancelButton = 2,
		HasPromptField = 4,
		HasMessage = 8,
	}

	/// <summary>
	/// The mouse cursor a page asks for.
	/// </summary>
	public enum CursorType
	{
		Pointer,
		Cross,
		Hand,
		IBeam,
		Wait,
		Help,
		EastResize,
		NorthResize,
		NortheastResize,
		NorthwestResize,
		SouthResize,
		SoutheastResize,
		SouthwestResize,
		WestResize,
		NorthSouthResize,
		EastWestResize,
		NortheastSouthwestResize,
		NorthwestSoutheastResize,
		ColumnResize,
		RowResize,
		MiddlePanning,
		EastPanning,
		NorthPanning,
		NortheastPanning,
		NorthwestPanning,
		SouthPanning,
		SoutheastPanning,
		SouthwestPanning,
		WestPanning,
		Move,
		VerticalText,
		Cell,
		ContextMenu,
		Alias,
		Progress,
		NoDrop,
		Copy,
		None,
		NotAllowed,
		ZoomIn,
		ZoomOut,
		Custom,
	}
}
