/*
 * Runs a Leadboard against a local HTTP service and checks that the best scores come back ranked.
 * Serve takes a free port, starts an HttpListener on it and points the score host at it through
 * GAME_HOST_MAP. A background thread answers each request from the scores it has stored. The test
 * sends three scores and, after each, runs frames until one more board slot is filled. It clears
 * the variable at the end, even on failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Leadboard talks to the score service through WWW; the service is a plain HTTP listener on 127.0.0.1.</summary>
public class LeaderboardTests : GameTest {
    [Fact]
    public void SentScoresComeBackAsTheBestScoresHighestFirst() {
        try {
            using HttpListener service = Serve();
            Leadboard board = new GameObject("leaderboard").AddComponent<Leadboard>();
            Engine.RunFrames(1);

            board.SendHighScore("ann", 500);              // success answer -> the board fetches the best scores
            RunUntil(() => board.topPlayers[0].name != null);
            board.SendHighScore("bob", 300);
            RunUntil(() => board.topPlayers[1].name != null);
            board.SendHighScore("cy", 400);
            RunUntil(() => board.topPlayers[2].name != null);

            // The service answers in arrival order (ann, bob, cy), so the ranking here comes from
            // the board itself. Unfilled slots keep a null name and a score of 0.
            Assert.Equal(new[] { "ann", "cy", "bob", null, null }, Array.ConvertAll(board.topPlayers, p => p.name));
            Assert.Equal(new[] { 500f, 400f, 300f, 0f, 0f }, Array.ConvertAll(board.topPlayers, p => p.score));
        } finally {
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", null);
        }
    }

    /// <summary>
    /// The score service, mapped in the README's form (host=127.0.0.1:port): createScore stores the
    /// username and score it is sent and answers success; getBestScores answers what is stored.
    /// </summary>
    static HttpListener Serve() {
        // Port 0 lets the system pick a free port. The probe is closed again straight away so the
        // HttpListener can bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener service = new HttpListener();
        service.Prefixes.Add("http://127.0.0.1:" + port + "/");
        service.Start();
        Environment.SetEnvironmentVariable("GAME_HOST_MAP", "www.scoreoid.com=127.0.0.1:" + port);
        // Only the serving thread touches this, and it handles one request at a time, so the
        // stored scores build up in order.
        StringBuilder stored = new StringBuilder();
        new Thread(() => {
            try {
                while (service.IsListening) {
                    HttpListenerContext context = service.GetContext();
                    HttpListenerRequest request = context.Request;
                    string answer = "<success/>";
                    // Any other path, such as getBestScores, gets every stored player. For
                    // example, username=ann with score=500 is stored as a player element with
                    // those two attributes.
                    if (request.Url.AbsolutePath == "/api/createScore") {
                        stored.Append("<player username=\"" + request.QueryString["username"] + "\"><score score=\"" + request.QueryString["score"] + "\"/></player>");
                    } else {
                        answer = "<scores>" + stored + "</scores>";
                    }
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            } catch (HttpListenerException) { } catch (ObjectDisposedException) { } catch (InvalidOperationException) { }
        }) { IsBackground = true }.Start();
        return service;
    }

    /// <summary>
    /// Gives up after five seconds without failing, so a missing answer shows up in the test's
    /// later asserts instead.
    /// </summary>
    static void RunUntil(Func<bool> done) {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 5000) {
            Engine.RunFrames(1);
            Thread.Sleep(5);
        }
    }
}
