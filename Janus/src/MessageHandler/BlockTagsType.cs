/*
 * Tags for where a message sits relative to a block: alone, at its start or end, inside it, or
 * none.
 */
namespace Janus.MessageHandler
{
	public enum BlockTagsType
	{
		SINGLE,
		BLOCKSTART,
		BLOCKEND,
		INBLOCK,
		NONE
	};
}
