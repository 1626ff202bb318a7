// Stand-in for the LED display terminal (a device, not rebuilt): the small HTTP/1.1 reader and
// writer its gateway port speaks (plain or TLS on the same port), with chunked and multipart bodies.
using System.Globalization;
using System.Net;
using System.Text;

namespace TerminalStandIn;

/// <summary>One request as the terminal received it.</summary>
public sealed class HttpRequest
{
    public string Method { get; init; } = "GET";
    /// <summary>Decoded path without the query, e.g. "/terminal/core/v1/brightness".</summary>
    public string Path { get; init; } = "/";
    public Dictionary<string, string> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Query string, url-encoded form and multipart text fields, merged.</summary>
    public Dictionary<string, string> Parameters { get; } = new(StringComparer.OrdinalIgnoreCase);
    public byte[] Body { get; set; } = [];
    /// <summary>File parts of a multipart body (field name, file name, bytes).</summary>
    public List<(string Name, string FileName, byte[] Content)> Files { get; } = new();

    public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : "";

    public string Param(params string[] names)
    {
        foreach (var n in names)
        {
            if (Parameters.TryGetValue(n, out var v) && !string.IsNullOrEmpty(v)) return v;
        }
        return "";
    }

    public bool IsMultipart => Header("Content-Type").StartsWith("multipart/", StringComparison.OrdinalIgnoreCase);
    public bool IsForm => Header("Content-Type").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
}

/// <summary>One reply: status, content type and bytes.</summary>
public sealed class HttpResponse
{
    public int Status { get; init; } = 200;
    public string ContentType { get; init; } = "application/json; charset=utf-8";
    public byte[] Body { get; init; } = [];
    public Dictionary<string, string> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);

    public static HttpResponse Json(string json, int status = 200) =>
        new() { Status = status, Body = Encoding.UTF8.GetBytes(json) };

    public static HttpResponse Bytes(byte[] bytes, string contentType = "application/octet-stream") =>
        new() { Body = bytes, ContentType = contentType };
}

/// <summary>Buffered byte reader over a connection stream, so head lines and bodies share one buffer.</summary>
internal sealed class ByteReader(Stream stream)
{
    private readonly byte[] _buf = new byte[16 * 1024];
    private int _pos;
    private int _len;

    private async Task<bool> FillAsync(CancellationToken ct)
    {
        _pos = 0;
        _len = await stream.ReadAsync(_buf.AsMemory(0, _buf.Length), ct).ConfigureAwait(false);
        return _len > 0;
    }

    /// <summary>A line without its CRLF; null at end of stream.</summary>
    public async Task<string?> ReadLineAsync(CancellationToken ct)
    {
        var line = new List<byte>(128);
        while (true)
        {
            if (_pos >= _len && !await FillAsync(ct).ConfigureAwait(false))
                return line.Count == 0 ? null : Encoding.UTF8.GetString(line.ToArray());
            byte b = _buf[_pos++];
            if (b == (byte)'\n')
            {
                if (line.Count > 0 && line[^1] == (byte)'\r') line.RemoveAt(line.Count - 1);
                return Encoding.UTF8.GetString(line.ToArray());
            }
            line.Add(b);
            if (line.Count > 64 * 1024) throw new InvalidDataException("header line too long");
        }
    }

    public async Task<byte[]> ReadExactAsync(long count, CancellationToken ct)
    {
        var result = new byte[count];
        long done = 0;
        while (done < count)
        {
            if (_pos >= _len && !await FillAsync(ct).ConfigureAwait(false))
                throw new EndOfStreamException("body shorter than announced");
            int n = (int)Math.Min(count - done, _len - _pos);
            Array.Copy(_buf, _pos, result, done, n);
            _pos += n;
            done += n;
        }
        return result;
    }
}

internal static class HttpWire
{
    public static async Task<HttpRequest?> ReadRequestAsync(ByteReader reader, Stream stream, CancellationToken ct)
    {
        string? requestLine;
        do
        {
            requestLine = await reader.ReadLineAsync(ct).ConfigureAwait(false);
            if (requestLine == null) return null;
        } while (requestLine.Length == 0);

        var parts = requestLine.Split(' ');
        if (parts.Length < 2) throw new InvalidDataException("bad request line: " + requestLine);
        string target = parts[1];
        // An absolute target (proxy form) keeps only its path and query.
        if (Uri.TryCreate(target, UriKind.Absolute, out var abs) && (abs.Scheme == "http" || abs.Scheme == "https"))
            target = abs.PathAndQuery;
        int q = target.IndexOf('?');
        var request = new HttpRequest
        {
            Method = parts[0].ToUpperInvariant(),
            Path = Uri.UnescapeDataString(q < 0 ? target : target[..q]),
        };
        if (q >= 0) ParseUrlEncoded(target[(q + 1)..], request.Parameters);

        string? line;
        while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync(ct).ConfigureAwait(false)))
        {
            int colon = line.IndexOf(':');
            if (colon > 0) request.Headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
        }

        if (request.Header("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
        {
            await stream.WriteAsync("HTTP/1.1 100 Continue\r\n\r\n"u8.ToArray(), ct).ConfigureAwait(false);
            await stream.FlushAsync(ct).ConfigureAwait(false);
        }

        if (request.Header("Transfer-Encoding").Contains("chunked", StringComparison.OrdinalIgnoreCase))
        {
            using var body = new MemoryStream();
            while (true)
            {
                string sizeLine = await reader.ReadLineAsync(ct).ConfigureAwait(false) ?? "0";
                int semi = sizeLine.IndexOf(';');
                long size = long.Parse((semi < 0 ? sizeLine : sizeLine[..semi]).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (size == 0)
                {
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync(ct).ConfigureAwait(false))) { }
                    break;
                }
                body.Write(await reader.ReadExactAsync(size, ct).ConfigureAwait(false));
                await reader.ReadLineAsync(ct).ConfigureAwait(false);
            }
            request.Body = body.ToArray();
        }
        else if (long.TryParse(request.Header("Content-Length"), out long length) && length > 0)
        {
            request.Body = await reader.ReadExactAsync(length, ct).ConfigureAwait(false);
        }

        if (request.IsForm && request.Body.Length > 0 && request.Body[0] != (byte)'{' && request.Body[0] != (byte)'[')
            ParseUrlEncoded(Encoding.UTF8.GetString(request.Body), request.Parameters);
        else if (request.IsMultipart) ParseMultipart(request);
        return request;
    }

    public static async Task WriteResponseAsync(Stream stream, HttpResponse response, bool keepAlive, CancellationToken ct)
    {
        var head = new StringBuilder();
        head.Append("HTTP/1.1 ").Append(response.Status).Append(' ')
            .Append(ReasonPhrase(response.Status)).Append("\r\n");
        head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
        head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
        head.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n");
        foreach (var h in response.Headers) head.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
        head.Append("\r\n");
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head.ToString()), ct).ConfigureAwait(false);
        await stream.WriteAsync(response.Body, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }

    private static string ReasonPhrase(int status) => status switch
    {
        101 => "Switching Protocols",
        200 => "OK",
        400 => "Bad Request",
        401 => "Unauthorized",
        404 => "Not Found",
        405 => "Method Not Allowed",
        _ => "Status",
    };

    public static void ParseUrlEncoded(string text, Dictionary<string, string> into)
    {
        foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair[..eq]);
            string value = eq < 0 ? "" : WebUtility.UrlDecode(pair[(eq + 1)..]);
            into[key] = value;
        }
    }

    /// <summary>Splits a multipart body: text parts become parameters, parts with a file name become files.</summary>
    private static void ParseMultipart(HttpRequest request)
    {
        string contentType = request.Header("Content-Type");
        int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (b < 0) return;
        string boundary = contentType[(b + 9)..].Split(';')[0].Trim().Trim('"');
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] body = request.Body;
        int start = IndexOf(body, delimiter, 0);
        while (start >= 0)
        {
            int partStart = start + delimiter.Length;
            if (partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-') break;
            partStart += 2; // CRLF after the delimiter
            int next = IndexOf(body, delimiter, partStart);
            if (next < 0) break;
            int partEnd = next - 2; // CRLF before the next delimiter
            int headEnd = IndexOf(body, "\r\n\r\n"u8.ToArray(), partStart);
            if (headEnd < 0 || headEnd > partEnd) break;
            string head = Encoding.UTF8.GetString(body, partStart, headEnd - partStart);
            byte[] content = body[(headEnd + 4)..Math.Max(headEnd + 4, partEnd)];
            string disposition = head.Split("\r\n").FirstOrDefault(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) ?? "";
            string name = DispositionValue(disposition, "name");
            string fileName = DispositionValue(disposition, "filename");
            if (fileName.Length > 0) request.Files.Add((name, fileName, content));
            else if (name.Length > 0) request.Parameters[name] = Encoding.UTF8.GetString(content);
            start = next;
        }
    }

    private static string DispositionValue(string disposition, string key)
    {
        foreach (var piece in disposition.Split(';'))
        {
            var kv = piece.Trim();
            if (kv.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                return kv[(key.Length + 1)..].Trim('"');
        }
        return "";
    }

    private static int IndexOf(byte[] haystack, byte[] needle, int from)
    {
        int i = haystack.AsSpan(from).IndexOf(needle);
        return i < 0 ? -1 : i + from;
    }
}
