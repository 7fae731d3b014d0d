/*
 * Saves and restores the current lesson's active filters in a binary file named by the lesson id,
 * inside a Filters folder under the cache path. Store serializes the lesson id and filters with
 * GetBytes and replaces any earlier file. Load reads the file back with ConstructAnnotations and
 * returns the filters only if the stored id matches the current lesson. Clear removes the whole
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Model;

public class FilterStorageHandler
{
    private string filterFolder;

    public FilterStorageHandler()
    {
        filterFolder = ApplicationProxy.instance.CacheDataPath + Path.DirectorySeparatorChar + "Filters";
    }

    public void Clear()
    {
        FileSystemProxy.instance.Delete(filterFolder);
    }

    public void Store()
    {
        string identifier = ClassLessonProxy.instance.currentLesson.lessonID;
        string fileName = filterFolder + Path.DirectorySeparatorChar + identifier;
        FileSystemProxy.instance.Delete(fileName);
        FileSystemProxy.instance.WriteAllBytes(fileName, GetBytes(identifier, ClassLessonProxy.instance.ActiveFilters.ToArray()));
    }

    public List<string> Load()
    {
        string identifier = ClassLessonProxy.instance.currentLesson.lessonID;
        string fileName = filterFolder + Path.DirectorySeparatorChar + identifier;
        // If the data holds no record, identifier stays null, the comparison fails and an empty
        // list is returned.
        ConstructAnnotations(FileSystemProxy.instance.ReadAllBytes(fileName, FileSystemProxy.ErrorResponse.Ignore), out string loadIdentifier, out List<string> filters);
        return loadIdentifier == identifier ? filters : new List<string>();
    }

    /// <summary>
    /// Layout: a 4-byte length and the ASCII bytes of the id, a 4-byte count, then a length and
    /// bytes for each filter. Null filters are skipped in both passes, so the count matches the
    /// entries written. Example: id "L1" with filters "a", null, "bc" gives 4+2+4+(4+1)+(4+2) = 21
    /// bytes.
    /// </summary>
    private byte[] GetBytes(string identifier, string[] appliedFilters)
    {
        List<byte> rawData = new List<byte>();

        byte[] encodedIdentifier = System.Text.Encoding.ASCII.GetBytes(identifier);
        rawData.AddRange(BitConverter.GetBytes(encodedIdentifier.Length));
        rawData.AddRange(encodedIdentifier);
        
        int validEntries = 0;
        foreach (string filter in appliedFilters)
        {
            if(filter == null)
                continue;
            validEntries++;
        }
        rawData.AddRange(BitConverter.GetBytes(validEntries));
        foreach (string filter in appliedFilters)
        {
            if(filter == null)
                continue;
            byte[] encodedFilter = System.Text.Encoding.ASCII.GetBytes(filter);
            rawData.AddRange(BitConverter.GetBytes(encodedFilter.Length));
            rawData.AddRange(encodedFilter);
        }

        return rawData.ToArray();
    }
    
    private static void ConstructAnnotations(byte[] rawData, out string identifier, out List<string> filters)
    {
        identifier = null;
        filters = new List<string>();
        using (Stream source = new MemoryStream(rawData))
        using (BinaryReader reader = new BinaryReader(source))
        {
            // Reads records until the stream ends. With more than one record the last id wins, and
            // all filters go into one list.
            while (reader.PeekChar() != -1)
            {
                int identifierLength = reader.ReadInt32();
                identifier = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(identifierLength));
                int entries = reader.ReadInt32();
                for (int i = 0; i < entries; i++)
                {
                    int filterLen = reader.ReadInt32();
                    filters.Add(System.Text.Encoding.ASCII.GetString(reader.ReadBytes(filterLen)));
                }
                
            }
        }
    }
} 
