/*
 * Read-only records for a book's page spreads. Each spread holds its tag, size, remote and local
 * paths and page numbers, and a book groups spreads under a level and source type.
 */
using System.Collections.Generic;
using TORLAVAN.Model;

public class BookSpreadVO
{
    public readonly string Level;
    public readonly string SourceType;
    public readonly List<PageSpreadVO> Spreads;
    public readonly string BookName;
    public readonly int SortOrder;

    public BookSpreadVO(string level, string sourceType, List<PageSpreadVO> spreads)
    {
        Level = level;
        SourceType = sourceType;
        Spreads = spreads;
        // Sort order and display name come from the course's source type mapping, so sourceType
        // must already be present there.
        SortOrder = CourseProxy.instance.SourceTypeMapping[sourceType].SortOrder;
        BookName = CourseProxy.instance.SourceTypeMapping[sourceType].Text;
    }
}

public class PageSpreadVO
{
    public readonly string Tag;
    public readonly string FileSize;
    public readonly string RemotePath;
    public readonly string LocalPath;
    public readonly List<int> PageNumbers;

    public PageSpreadVO(string tag, string fileSize, string remotePath, string localPath, List<int> pageNumbers)
    {
        Tag = tag;
        FileSize = fileSize;
        RemotePath = remotePath;
        LocalPath = localPath;
        PageNumbers = pageNumbers;
    }
}
