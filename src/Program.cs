/*
 * Reads a baud rate (/b), a COM port number (/p) and a file name from the command line, and turns
 * the rate into a speed code from 1 to 5. It then starts Dlookup.exe with these values and waits
 * for it to exit. Every step is reported through Log, which writes to the console and appends to a
 * log file. The log file gets a timestamp header before the first line written in each run.
 */
using System;

using System.IO;
using System.Diagnostics;

/*-----------------------------------------------------------------*/
/*
 * scp2_upl /b19200 /p5 plik.txt
 */
/*-----------------------------------------------------------------*/
namespace scp2_upl
{
    class Program
    {
        /// <summary>
        /// Relative path, so the log lands in the current working directory.
        /// </summary>
        private static string appLog = "scp2_upl_log.txt";
        /// <summary>
        /// Set after the first successful append, so the timestamp header is written once per run;
        /// if that append fails, the next call tries the header again.
        /// </summary>
        private static bool first_log = false;

        static void Main(string[] args)
        {
            // Defaults stay in force when a switch is missing; the file name "IN.TXT" is used only
            // if no plain argument is given.
            string arg_b = "19200";
            string arg_p = "5";
            string arg_file = "IN.TXT";
            // Neither the interface nor cpt_pokaz can be changed from the command line.
            int arg_interface = 2;
            int cpt_port = 5;       // Com5
            int cpt_speed = 4;       // 19200bd
            int cpt_pokaz = 1;      // pokazuj wynik
            bool correct = false;   // czy przeszły prawidłowo parametry
            bool error = false;     // czy któryś parametr był błędny

            Log(">");
            Log("************************************************");
            Log("**          Przykład Sp. z o.o. 2013          **");
            Log("** Program do konwersji parametrów wywołania. **");
            Log("************************************************\r\n");

            // Passing this count check does not ensure that a /b or /p was given; that is decided
            // later through correct and error.
            if(args.Length<3) {
                Log("Program wymaga 3 parametrów.\r\nPrzykład wywołania: scp2_upl /b19200 /p5 plik.txt");
                return;
            }
            // Skaner parametrów wywołania
            for (int i = 0; i < args.Length; i++)
            {
                // Arguments of two characters or fewer, such as a bare "/b", are skipped. The
                // prefix test is case-sensitive, so "/B9600" is taken as the file name.
                if (args[i].Length > 2)
                {
                    if (args[i].Substring(0, 2) == "/b")
                    {
                        arg_b = args[i].Substring(2, args[i].Length - 2);
                        try
                        {
                            // int.Parse throws on text like "19200x" or on overflow, which is
                            // caught below. An unlisted number such as 14400 parses but falls to
                            // the default and gets code 1, the same as 115200.
                            switch(int.Parse(arg_b)) {
                                case 115200 : cpt_speed = 1;break;
                                case 57600  : cpt_speed = 2;break;
                                case 38400  : cpt_speed = 3;break;
                                case 19200  : cpt_speed = 4;break;
                                case 9600   : cpt_speed = 5;break;
                                default     : cpt_speed = 1;break;
                            }
                            // A bad /b or /p stops the work whatever follows it, and with no /b or
                            // /p at all the flag stays false.
                            correct = true;
                        }
                        catch
                        {
                            Log("Wartość parametru /b musi być liczbą !");
                            error = true;
                        }
                    }
                    else
                        if (args[i].Substring(0, 2) == "/p")
                        {
                            arg_p = args[i].Substring(2, args[i].Length - 2);
                            try
                            {
                                // The port number is not range-checked, so /p0 or /p-3 is
                                // accepted.
                                cpt_port = int.Parse(arg_p);
                                correct = true;
                            }
                            catch
                            {
                                Log("Wartość parametru /p musi być liczbą !");
                                error = true;
                            }
                        }
                        else
                            arg_file = args[i];
                }
            }

            Log("Predkosc='" + arg_b + "', Port='" + arg_p + "', Plik='" + arg_file + "'");
            Log("CPT_Predkosc='" + cpt_speed.ToString() + "', CPT_Port='" + cpt_port.ToString() + "', CPT_Plik='" + arg_file + "', CPT_Interfejs='" + arg_interface.ToString() + "', CPT_Pokaz='" + cpt_pokaz.ToString() + "'");

            if (!correct || error)
            {
                Log("Błędne parametry, przerywam pracę !");
                return;
            }

            // parametry zgodnie z nowymi ustawieniami
            ProcessStartInfo pi = new ProcessStartInfo();
            pi.CreateNoWindow = false;
            // The program is started directly, not through the shell.
            pi.UseShellExecute = false;
            pi.FileName = "Dlookup.exe";
            pi.WindowStyle = ProcessWindowStyle.Normal;
            // The external program receives one comma-separated argument, for example
            // "plik.txt,5,4,2,1" for /b19200 /p5, so a file name containing a comma shifts the
            // fields.
            pi.ArgumentList.Add(arg_file + "," + cpt_port + "," + cpt_speed + "," + arg_interface + "," + cpt_pokaz);

            // uruchom nowy proces i poczekaj na zakończenie
            // kolejno podaj: nazwę pliku, numer portu COM, kod prędkości, interfejs i pokaz
            try
            {
                // Process.Start throws if Dlookup.exe cannot be started, for example when it is
                // not found; the catch below logs this. The exit code is never read.
                using (Process p = Process.Start(pi))
                {
                    // Blocks until the external program ends, so this program finishes only after
                    // it.
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // ArgumentList[0] is the single combined argument added above.
                Log("Błąd procesu=" + ex.Message + "\r\n\tPlik=" + pi.FileName + "\r\n\tArgumenty=" + pi.ArgumentList[0]);
            }
        }

        /// <summary>
        /// Only the append is inside the try, so a failure in File.Exists or File.Create reaches
        /// the caller.
        /// </summary>
        public static void Log(string Message)
        {
            Console.WriteLine(Message);
            if (!File.Exists(appLog))
            {
                FileStream fs = File.Create(appLog);
                fs.Close();
            }
            try
            {
                using (StreamWriter log1 = File.AppendText(appLog))
                {
                    if (!first_log)
                    {
                        DateTime dt = DateTime.Now;
                        // The header is a ">" line, then the local time as day-month-year with a
                        // 24-hour clock, then the message.
                        log1.WriteLine(">\r\n{0}\r\n{1}", dt.ToString("dd-MM-yyyy HH:mm:ss"), Message);
                        first_log = true;
                    }
                    else
                    {
                        log1.WriteLine(Message);
                    }
                }
            }
            catch (Exception) { }
        }

    }
}
