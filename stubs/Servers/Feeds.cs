// Plain stand-ins for the news feed and the update feed. The news feed is a websocket at /news
// that sends every connected client each item ({headline, summary, coins}) posted to /news; the
// update feed serves updater.xml and the stand-in installer it names.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

public static class Feeds
{
    public static void Map(WebApplication app)
    {
        var clients = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();
        app.UseWebSockets();

        app.MapGet("/news", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
                return Results.BadRequest();
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            clients[socket] = new SemaphoreSlim(1);
            var buffer = new byte[1024];
            try
            {
                while ((await socket.ReceiveAsync(buffer, context.RequestAborted)).MessageType != WebSocketMessageType.Close) { }
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception) { }
            clients.TryRemove(socket, out _);
            return Results.Empty;
        });

        app.MapPost("/news", async (JsonElement item) =>
        {
            var message = Encoding.UTF8.GetBytes(item.GetRawText());
            foreach (var (socket, sending) in clients)
            {
                await sending.WaitAsync();
                try { await socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None); }
                catch (Exception) { }
                finally { sending.Release(); }
            }
            return Results.Ok(new { sent = clients.Count });
        });

        app.MapGet("/updater.xml", () => Results.File(Path.Combine(app.Environment.ContentRootPath, "updater.xml"), "text/xml"));
        app.MapGet("/downloads/MiriTorSetup.cmd", () => Results.File(Path.Combine(app.Environment.ContentRootPath, "MiriTorSetup.cmd"), "application/octet-stream"));
    }
}
