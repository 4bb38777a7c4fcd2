/*
 * Holds one shared text encoding, selected by code page number, for byte conversions in the comms
 * code.
 */
using System.Text;

namespace Janus.Comms
{
  public class Comms
  {
    public static readonly Encoding BYTE_ENCODING = Encoding.GetEncoding(28591);

    public Comms()
		{
		}
  }
}
