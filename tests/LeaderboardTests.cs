using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>J29: Leadboard talks to the score service through WWW; the service is a listener on 127.0.0.1.</summary>
public class LeaderboardTests : GameTest {
    const string Scores =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><scores>" +
        "<player username=\"bob\"><score score=\"200\"/></player>" +
        "<player username=\"ann\"><score score=\"500\"/></player>" +
        "<player username=\"cy\"><score score=\"300\"/></player>";
    const string Later = "<player username=\"dee\"><score score=\"100\"/></player>";

    [Fact]
    public void SendingAScoreFetchesTheBestScoresInOrderWithoutRepeatingThem() {
        List<string> asked = new List<string>();
        try {
            using HttpListener service = Serve(asked);
            Leadboard board = new GameObject("leaderboard").AddComponent<Leadboard>();
            Engine.RunFrames(1);

            board.SendHighScore("ann", 500);              // success answer -> the board fetches the best scores
            RunUntil(() => board.topPlayers[0].name != null);
            board.GetBestScores();                        // the second answer adds dee; the first entries must not repeat
            RunUntil(() => board.topPlayers[3].name != null);

            Assert.Contains("/api/createScore", asked[0]);
            Assert.Contains("username=ann", asked[0]);
            Assert.Contains("/api/getBestScores", asked[1]);
            Assert.Equal(new[] { "ann", "cy", "bob", "dee", null },
                Array.ConvertAll(board.topPlayers, p => p.name));
            Assert.Equal(-500f, board.topPlayers[0].score); // kept negated so that ascending order is best first
        } finally {
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", null);
        }
    }

    /// <summary>Answers createScore with success, the first getBestScores with three players and later ones with four.</summary>
    static HttpListener Serve(List<string> asked) {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener service = new HttpListener();
        service.Prefixes.Add("http://127.0.0.1:" + port + "/");
        service.Start();
        Environment.SetEnvironmentVariable("GAME_HOST_MAP", "www.scoreoid.com=http://127.0.0.1:" + port);
        new Thread(() => {
            try {
                while (service.IsListening) {
                    HttpListenerContext context = service.GetContext();
                    string url = context.Request.Url.PathAndQuery;
                    int fetches;
                    lock (asked) { asked.Add(url); fetches = asked.FindAll(u => u.Contains("getBestScores")).Count; }
                    string answer = url.Contains("createScore") ? "<success/>" : Scores + (fetches > 1 ? Later : "") + "</scores>";
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            } catch (HttpListenerException) { } catch (ObjectDisposedException) { } catch (InvalidOperationException) { }
        }) { IsBackground = true }.Start();
        return service;
    }

    static void RunUntil(Func<bool> done) {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 5000) {
            Engine.RunFrames(1);
            Thread.Sleep(5);
        }
    }
}
