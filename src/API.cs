/*
 * Runs HTTP uploads and downloads on new background threads and reports each outcome through a
 * callback of (error message, result), where one of the two is null. Upload sends a POST body made
 * of a header string followed by a file's bytes, and Download saves a response body to a path or
 * into a directory. Both copy bytes through Pipe, and the callback runs on the worker thread
 * rather than the caller's.
 */
using Xilium.CefGlue;
using System.Net;
using System.Threading;
using System;
using System.IO;
using System.Net.Mime;
using System.Web;

namespace LantaVan
{
	class API
	{
		public static void Upload(string source, string url, string contentType, string header, Action<string, string> callback)
		{
            new Thread(new ThreadStart(delegate
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // With write buffering off, ContentLength must be set before GetRequestStream and
                // must match the bytes written exactly.
                request.AllowWriteStreamBuffering = false;
                request.KeepAlive = false;
                request.Timeout = -1;
                request.ProtocolVersion = System.Net.HttpVersion.Version10;
                request.Method = "POST";
                request.ContentType = contentType;

                try
                {
                    using (var input = File.OpenRead(source))
                    {
                        var headerBytes = System.Text.Encoding.UTF8.GetBytes(header);
                        request.ContentLength = headerBytes.Length + input.Length;

                        using (Stream stream = request.GetRequestStream())
                        {
                            // The writer is flushed and never disposed, because disposing it would
                            // close the request stream before Pipe writes the file.
                            var sw = new StreamWriter(stream);
                            sw.Write(header);
                            sw.Flush();

                            Pipe(input, stream);
                        }
                    }

                    using (WebResponse webResponse = request.GetResponse())
                        callback(null, new StreamReader(webResponse.GetResponseStream()).ReadToEnd());
                }
                catch (Exception e)
                {
                    // Any failure in opening, sending or reading reaches the caller only as the
                    // exception message.
                    callback(e.Message, null);
                }
            })).Start();
		}

		public static void Download(string url, string target, Action<string, string> callback)
		{
			new Thread(new ThreadStart(delegate
			{
				try
				{
					using (WebResponse webResponse = WebRequest.Create(url).GetResponse())
					{
                        // When target is an existing directory, the file name comes from the
                        // response headers; otherwise target is used as the file path.
                        if (Directory.Exists(target) && (File.GetAttributes(target) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            target = Path.Combine(target, Path.GetFileName(GetName(webResponse)));
                        }

						using (FileStream fileStream = File.Create(target))
						{
							Pipe(webResponse.GetResponseStream(), fileStream);
							callback(null, target);
						}
					}
				}
				catch (Exception exception)
				{
					callback(exception.Message, null);
				}
			})).Start();
		}

        private static string GetName(WebResponse webResponse)
        {
            var text = webResponse.Headers["Content-Disposition"];

            if (text != null)
            {
                var pos = text.IndexOf("filename*=utf-8''");

                if (pos >= 0)
                {
                    // 17 is the length of the extended-parameter prefix, so attachment;
                    // filename*=utf-8''a%20b.txt becomes attachment; filename=a%20b.txt, which
                    // ContentDisposition can parse and UrlDecode turns into a b.txt.
                    text = text.Substring(0, pos) + "filename=" + text.Substring(pos + 17);
                }

                var disposition = new ContentDisposition(text);

                if (disposition.FileName != null)
                {
                    return HttpUtility.UrlDecode(disposition.FileName);
                }
            }
            // The tick count gives each fallback name a value that differs between calls.
            return "download-" + DateTime.Now.Ticks + ".tmp";
        }

        private static void Pipe(Stream input, Stream output)
        {
            byte[] buffer = new byte[16 * 1024];

            int length = 0;

            // Read returns 0 only at end of stream, so the loop copies up to 16 KB per pass until
            // the input is used up.
            while ((length = input.Read(buffer, 0, buffer.Length)) > 0)
                output.Write(buffer, 0, length);
        }
    }
}
