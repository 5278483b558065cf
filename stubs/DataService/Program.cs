// Stands in for the statistics data service (https://www.cbr.ru/dataservice) that the generated
// client IO.Swagger calls: an HTTP server on 127.0.0.1 answering the service's routes from
// data.json, filtered by every query parameter.
using System;
using System.Threading;

namespace DataService
{
    class Program
    {
        static void Main(string[] args)
        {
            new Server(int.Parse(args[0]));
            Console.WriteLine("Data service stand-in on http://127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
