/*
 * Parses command-line options with CommandLineParser, maps them onto an OperationModel and uploads
 * it through Connect. Because the upload runs in an async void method, Main cannot await it.
 * Instead, the parse-error path and the end of the upload both set the shared CanClose flag, and
 * Main polls that flag every 10 ms until it is set.
 */
using System;
using CommandLine;
using System.Threading.Tasks;
using EinsatzUpload.Model;
using System.Collections.Generic;

namespace EinsatzUpload
{
    class Program
    {
        /// <summary>
        /// Set to true by whichever path ends the run; Main's wait loop exits once it sees true.
        /// </summary>
        static bool CanClose;

        /// <summary>
        /// Short option names are case-sensitive: 'S' is Stichwort while 's' is EinsatzStatus, and
        /// 'A' and 'a' likewise name different options.
        /// </summary>
        public class Options
        {
            [Option('S', "Stichwort", Required = true)]
            public string Stichwort { get; set; }

            [Option('A', "Adresse", Required = true)]
            public string Adresse { get; set; }

            [Option('K', "ApiKey", Required = true)]
            public string ApiKey { get; set; }

            /*****************************************************************
            Hier Optionale felder
            ******************************************************************/

            [Option('R', "Ric", Required = false)]
            public string Ric { get; set; }

            [Option('E', "EinsatzNummer", Required = false)]
            public string EinsatzNummer { get; set; }

            [Option('F', "Sachverhalt", Required = false)]
            public string Sachverhalt { get; set; }

            /// <summary>
            /// Nullable, so an omitted coordinate stays null and yields a null string in the
            /// position instead of 0.
            /// </summary>
            [Option('a', "Lat", Required = false)]
            public double? Lat { get; set; }

            [Option('n', "Lng", Required = false)]
            public double? Lng { get; set; }

            /// <summary>
            /// When omitted, both enums keep their zero default, which is None here and New for the
            /// status.
            /// </summary>
            [Option('U', "UpdateStrategy", Required = false,HelpText="None/ByNumber/ByAddress/ByPosition")]
            public OperationModel.UpdateStrategy UpdateStrategy { get; set; }

            [Option('s', "EinsatzStatus", Required = false, HelpText="New/Update/Cancel/Close")]
            public OperationModel.OperationStatus OperationStatus { get; set; }
        }

        static void Main(string[] args)
        {
            var Logo = @"
                                       
                   ,,                                 ___________.__                       __          
                  ,,,,*                               \_   _____/|__| ____   ___________ _/  |_________
                *,,,,,                                 |    __)_ |  |/    \ /  ___/\__  \\   __\___   /
               ,,,,,,,   .                             |        \|  |   |  \\___ \  / __ \|  |  /    / 
             ,**,,,,,,   ,,                           /_______  /|__|___|  /____  >(____  /__| /_____ \
            **** ,,,,,   ,,,,                                 \/         \/     \/      \/           \/
           /**** ,,,,,,   ,,,,                         ____ ___        .__                    ____     
           //**   ,,,,,,   ,,,,,                      |    |   \______ |  |   _________     __| _/     
       (   ///**   ,,,,,,   *,,,,                     |    |   /\____ \|  |  /  _ \__  \   / __ |      
      ((   ///**    ,,,,,,.  ,,,,,                    |    |  / |  |_> >  |_(  <_> ) __ \_/ /_/ |      
      ((    ///**,    ,,,,,,  ,,,,                    |______/  |   __/|____/\____(____  /\____ |      
      #((    ///***    ,,,,,* ,,,,                              |__|                   \/      \/      
      #(((*   *//***    ,,,,, ,,,,     
       #((((    /****    ,,,,,,,,      
         ((((/   /****    ,,,,,,       
          ((((//  /****   ,,,,                        Zum upload von einem Einsatz nach Connect über
            (((//  /***   ,,,                         die öffentliche Schnittstelle. Weitere Informationen
             (((// /***   ,                           über dieses Programm bitte nachschauen unter:
               (/////*                                
                (/////                                https://docs.vendor.example
                  ////                           
                   //                                 Beispiel Software GmbH | Musterstr. 1 | 12345 Musterstadt";

            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(Logo);
            Console.ForegroundColor = ConsoleColor.White;

            // Exactly one callback runs. Both paths set CanClose; without that, the loop below
            // would never end.
            Parser.Default.ParseArguments<Options>(args)
                .WithParsed<Options>(opts =>
                {
                    RunOptions(opts);
                })
                .WithNotParsed<Options>((errs) =>
                {
                    HandleParseError(errs);
                });

            // RunOptions returns to Main at its first await, so this loop keeps the process alive
            // until the upload sets the flag.
            do
            {
                Task.Delay(10).Wait();
                //Warte auf codeausführung
            } while (CanClose == false);

        }

        static void HandleParseError(IEnumerable<Error> errs)
        {
            CanClose = true;
            Console.WriteLine("Eine Taste Drücken um zu Beenden.");
            // This runs synchronously on Main's thread, so the wait loop is reached only after a
            // key press and then exits at once.
            Console.ReadKey();
        }

        /// <summary>
        /// async void gives the caller no task to wait on, so completion is signalled only through
        /// CanClose.
        /// </summary>
        static async void RunOptions(Options opts)
        {
            var operation = new OperationModel()
            {
                Keyword = opts.Stichwort,
                Address = opts.Adresse,
                Facts = opts.Sachverhalt,
                Ric = opts.Ric,
                Status = opts.OperationStatus,
                Start = DateTime.Now,
                Number = opts.EinsatzNummer,
                Position = new OperationModel.PositionModel()
                {
                    Latitude = opts.Lat?.ToString().Replace(",", "."),
                    Longitude = opts.Lng?.ToString().Replace(",", "."),
                }
            };

            Console.WriteLine("Daten erfolgreich ausgelesen - Sende Einsatz an Server");

            // The API key is sent as the bearer token. A false result covers every failure inside
            // the upload, which has already been printed there.
            var res = await Connect.ConnectUpload(opts.ApiKey, operation, opts.UpdateStrategy);

            Console.WriteLine($"Anwort vom Server: {res}");
            // Set only after the server reply is printed, so Main cannot exit before the output
            // appears.
            CanClose = true;
            return;
        }
    }
}
