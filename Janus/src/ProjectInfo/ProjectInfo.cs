/*
 * Holds one shared instance that reports the program version, which falls back to "0.0" when the
 * stored string is empty.
 */
namespace Janus.ProjectInfo
{
	public class ProjectInfo
	{
		public static readonly ProjectInfo ProgInfo = new ProjectInfo();

		public string version
		{
			get
			{
                if (_version.Length > 0)
				    return _version;

                return "0.0";
			}
		}

        private string _version = "1.0.1";
    }
}
