/*
 * Holds an empty IPublish class and PlayRect, a mutable integer rectangle with position and size
 * fields.
 */
namespace Brireria.Core.Program.Publish
{
	public class IPublish
	{
		public IPublish()
		{
		}
	}

	public class PlayRect
	{
		public int X;

		public int Y;

		public int Height;

		public int Width;

		public PlayRect()
		{
		}
	}
}
