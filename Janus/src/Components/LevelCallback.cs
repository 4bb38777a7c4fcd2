/*
 * Callback signature that reports a level as a float.
 */
namespace Janus.Components
{
	public delegate void LevelCallback(float level);
}
