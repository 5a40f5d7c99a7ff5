// Stand-in for an Elasticsearch 7 server (none can be had here): keeps indexes in memory and answers what NEST 7.17.5 sends.
using System;
using System.Threading;
using Elasticsearch;

using (new ElasticsearchServer(args[0]))
{
    Console.WriteLine($"Elasticsearch stand-in listening on {args[0]}");
    Thread.Sleep(Timeout.Infinite);
}
