/*
 * Opens TCP connections for HTTP requests and has the signature of a SocketsHttpHandler connect
 * callback. Hosts outside a fixed set connect directly. Listed hosts first try their own address
 * under a 3-second limit, then retry the fixed backup IP on the same port if the socket fails or
 * times out. Cancellation by the caller is never retried.
 */
using System.Net;
using System.Net.Sockets;

namespace TalveRo.Services;

internal static class ApiNetworkFallback
{
    // 主域名连接超时/连接失败时改用备用服务器 IP 建立连接（同一 HTTPS 协议与 Host）；
    // HTTP 4xx/5xx 表示主服务已响应，不进入备用连接。
    public const string BackupServerIp = "203.0.113.10";

    // 短超时保证主域名 DNS/TCP 异常时连接不会长时间挂起。
    private static readonly TimeSpan DomainConnectTimeout = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Host names are matched case-insensitively.
    /// </summary>
    private static readonly HashSet<string> FallbackHosts = new(StringComparer.OrdinalIgnoreCase)
    {
        "www.quant-service.example",
        "quant-service.example",
        "admin.quant-service.example",
    };

    public static ValueTask<Stream> ConnectAsync(
        SocketsHttpConnectionContext context,
        CancellationToken cancellationToken)
    {
        var endpoint = context.DnsEndPoint;
        if (!FallbackHosts.Contains(endpoint.Host))
        {
            return ConnectEndpointAsync(endpoint, cancellationToken);
        }
        return ConnectWithBackupAsync(
            endpoint,
            new DnsEndPoint(BackupServerIp, endpoint.Port),
            cancellationToken);
    }

    /// <summary>
    /// The primary attempt runs under a linked token, so either the caller's cancellation or the
    /// 3-second timeout stops it. The using statement disposes the linked source once the method
    /// returns.
    /// </summary>
    internal static async ValueTask<Stream> ConnectWithBackupAsync(
        DnsEndPoint primaryEndpoint,
        DnsEndPoint backupEndpoint,
        CancellationToken cancellationToken)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(DomainConnectTimeout);
        try
        {
            return await ConnectEndpointAsync(primaryEndpoint, cts.Token);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested && ex is SocketException or OperationCanceledException)
        {
            // This runs only when the caller has not cancelled and the primary failed with a
            // socket error or the timeout. The backup attempt uses only the caller's token, so it
            // has no 3-second limit of its own. Any other exception from the primary attempt
            // propagates.
            return await ConnectEndpointAsync(backupEndpoint, cancellationToken);
        }
    }

    private static async ValueTask<Stream> ConnectEndpointAsync(
        DnsEndPoint endpoint,
        CancellationToken cancellationToken)
    {
        // NoDelay disables Nagle batching, so small writes are sent without waiting to coalesce.
        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp)
        {
            NoDelay = true,
        };
        try
        {
            await socket.ConnectAsync(endpoint, cancellationToken);
            // Because the stream owns the socket, disposing the stream also closes the connection.
            return new NetworkStream(socket, ownsSocket: true);
        }
        catch
        {
            // The socket is disposed here because no stream owns it yet, and the original
            // exception is rethrown unchanged.
            socket.Dispose();
            throw;
        }
    }
}
