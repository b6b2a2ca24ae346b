/*
 * Tests the archive against a fresh temp folder for each test instance. The constructor seeds two
 * trend zips in differing case and one non-zip file. The expectations show that the scheme is XML
 * that breaks file names into prefix, server, date, hour and machine fields, lowercases them,
 * escapes markup, and reports a missing folder as an error element.
 */
using System;
using System.IO;
using TrendsArchiveAccess;
using Xunit;

public class ArchiveTests
{
    readonly ITrendsArchive archive = new TrendsArchive.TrendsArchive();
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "archive");

    public ArchiveTests()
    {
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "tnd24_srv_01_20261213_05_m1.zip"), new byte[] { 1, 2, 3 });
        File.WriteAllText(Path.Combine(folder, "TND24_B_20261212_23_M2.ZIP"), "");
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
    }

    [Fact]
    public void ListsTrendFilesOnly()
    {
        string scheme;
        File.WriteAllText(Path.Combine(folder, "tnd24_a&b_20261213_05_m3.zip"), "");
        Assert.True(archive.GetArchiveScheme(folder, out scheme));
        // From tnd24_srv_01_20261213_05_m1 the server is srv_01, so it keeps its inner underscore;
        // TrendName joins machine, date and hour as m1:20261213,05.
        Assert.Contains("<Trend><Prefix>tnd24</Prefix><Server>srv_01</Server><Date>20261213</Date><Hour>05</Hour><Machine>m1</Machine>"
            + "<TrendName>m1:20261213,05</TrendName><TrendObjectName>tnd24_srv_01_20261213_05_m1</TrendObjectName></Trend>", scheme);
        // The upper-case TND24_B_20261212_23_M2.ZIP is still listed, with its fields in lower
        // case.
        Assert.Contains("<Server>b</Server><Date>20261212</Date><Hour>23</Hour><Machine>m2</Machine>", scheme);
        Assert.Contains("<Server>a&amp;b</Server>", scheme);
        // Exactly three <Trend> entries: the two seeded zips plus the one added here, so notes.txt
        // is left out.
        Assert.Equal(3, scheme.Split(new[] { "<Trend>" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void MissingFolderGivesErrorDocument()
    {
        string scheme, missing = Path.Combine(folder, "none");
        Assert.True(archive.GetArchiveScheme(missing, out scheme));
        // A missing literal path still returns true; the failure goes into the scheme text.
        Assert.EndsWith("<Error>Path not exists [" + missing + "]</Error>", scheme);
    }

    [Fact]
    public void ReturnsTrendBytesInsideFolderOnly()
    {
        byte[] data;
        // The trend id is the file name without its .zip extension.
        Assert.True(archive.GetTrendData(folder, "tnd24_srv_01_20261213_05_m1", out data));
        Assert.Equal(new byte[] { 1, 2, 3 }, data);
        File.WriteAllText(Path.Combine(folder, "..", "name.zip"), "");
        // A zip one level above the folder must not be reachable through a relative trend id.
        Assert.False(archive.GetTrendData(folder, "..\\name", out data));
        Assert.False(archive.GetTrendData(folder, "tnd24_none", out data));
    }

    [Fact]
    public void TranslatesEnvironmentVariableInDataSource()
    {
        string scheme, name = "TRENDS_" + Guid.NewGuid().ToString("N");
        Environment.SetEnvironmentVariable(name, Path.GetDirectoryName(folder));
        // The %name% part is expanded from the environment before the folder is read.
        Assert.True(archive.GetArchiveScheme("%" + name + "%\\archive", out scheme));
        Assert.Contains("<Machine>m1</Machine>", scheme);
        // An unset variable makes the call return false.
        Assert.False(archive.GetArchiveScheme("%" + name + "_UNSET%", out scheme));
    }
}
