// Stands in for the CDN buckets (files under Cdn/ beside the assembly: versionInfo.txt, menuconfig/meeplatform/*.json,
// bundleInfo.txt, asset bundles, content packages; a NAME.zip asked for where a folder NAME stands is that folder zipped
// on the fly; a PNG that no file holds is a blank white image) and for the web pages the client opens (portal, help, about,
// redirect targets), which are plain pages naming the address asked for.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>GET/HEAD cdn-*/{relative path}: the file under Cdn/, whichever bucket is named.</summary>
        Reply Cdn(Call c)
        {
            string root = Path.GetFullPath(Path.Combine(Home, "Cdn"));
            string file = Path.GetFullPath(Path.Combine(root, string.Join("/", c.Seg.Skip(1))));
            if (file.StartsWith(root + Path.DirectorySeparatorChar) && !File.Exists(file) && file.EndsWith(".zip") && Directory.Exists(file[..^4]))
            {
                var zip = new MemoryStream();
                ZipFile.CreateFromDirectory(file[..^4], zip);
                var z = new Reply { Type = "application/zip", Body = zip.ToArray() };
                z.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>("ETag", "\"" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(z.Body)) + "\""));
                return z;
            }
            if (file.StartsWith(root + Path.DirectorySeparatorChar) && !File.Exists(file) && file.EndsWith(".png"))
                return new Reply { Type = "image/png", Body = BlankPng(160, 100) };
            if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
                return Error(404, "notfound", "No file " + string.Join("/", c.Seg.Skip(1)));
            var info = new FileInfo(file);
            string ext = info.Extension.ToLowerInvariant();
            var r = new Reply { FilePath = file, Type = ext == ".json" ? "application/json" : ext == ".txt" ? "text/plain" : ext == ".png" ? "image/png" : ext == ".jpg" ? "image/jpeg" : "application/octet-stream" };
            r.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>("ETag", "\"" + info.Length.ToString("x") + "-" + info.LastWriteTimeUtc.Ticks.ToString("x") + "\""));
            return r;
        }

        /// <summary>A white PNG (8-bit grey): the art (a book's page spread) that no CDN file holds.</summary>
        static byte[] BlankPng(int width, int height)
        {
            var rows = new MemoryStream();
            using (var z = new ZLibStream(rows, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    z.Write(Enumerable.Repeat((byte)255, width).ToArray());
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray();
            foreach (var (type, data) in new[] { ("IHDR", header), ("IDAT", rows.ToArray()), ("IEND", new byte[0]) })
            {
                byte[] chunk = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                uint crc = 0xFFFFFFFF;
                foreach (byte b in chunk)
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++)
                        crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
                png.Write(BigEndian(data.Length).Concat(chunk).Concat(BigEndian((int)~crc)).ToArray());
            }
            return png.ToArray();
        }

        static byte[] BigEndian(int v) => BitConverter.GetBytes(IPAddress.HostToNetworkOrder(v));

        /// <summary>Any other address: a plain page naming the path and query asked for.</summary>
        Reply Page(Call c)
        {
            string path = "/" + string.Join("/", c.Seg);
            return Html(path, "<h1>" + WebUtility.HtmlEncode(path) + "</h1><ul>"
                + string.Concat(c.Fields.Properties().Select(p => "<li>" + WebUtility.HtmlEncode(p.Name + ": " + p.Value) + "</li>")) + "</ul>");
        }
    }
}
