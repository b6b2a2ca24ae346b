/*
 * Declares the host-facing contracts: lifecycle calls and archive queries returning results
 * through out parameters.
 */
namespace TrendsArchiveAccess
{
    public interface ITrendsArchiveControl
    {
        bool Init();
        bool Done();
    }

    public interface ITrendsArchive
    {
        bool GetArchiveScheme(string dataSource, out string archiveScheme);
        bool GetTrendData(string dataSource, string trendId, out byte[] trendData);
    }
}
