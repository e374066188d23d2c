namespace EW
{
	// The functions that "function/<name>/<type>/..." conditions call by name. The shipped
	// template names none, so the class holds none.
	public static class condition
	{
	}
}
