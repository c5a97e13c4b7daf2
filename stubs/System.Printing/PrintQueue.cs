// Stand-in for System.Printing (Windows-only; Mono has none). It implements only the members this
// project calls (TELVOVIO.OpenCloudPrint.PrintClient/Print/BasePrintServiceController.cs,
// TryGetPrinterStatus) and reads them from CUPS, through the IPP calls of libcups (the library
// Mono's own printing uses): Get-Printer-Attributes gives a queue's state and state reasons,
// Get-Jobs its unfinished jobs with name, state, pages and submit time.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Printing
{
    /// <summary>The local print server, i.e. the CUPS server libcups is set up for.</summary>
    public class PrintServer
    {
    }

    /// <summary>
    /// One CUPS queue. Refresh reads its state; the properties show what the last Refresh read.
    /// </summary>
    public class PrintQueue
    {
        private List<PrintSystemJobInfo> jobs = new List<PrintSystemJobInfo>();

        public PrintQueue(PrintServer printServer, string printQueueName)
        {
            Name = printQueueName;
            Refresh();
        }

        public string Name { get; }

        public PrintQueueStatus QueueStatus { get; private set; }

        public int NumberOfJobs => jobs.Count;

        public bool IsInError => (QueueStatus & PrintQueueStatus.Error) != 0;

        public bool PagePunt => (QueueStatus & PrintQueueStatus.PagePunt) != 0;

        public void Refresh()
        {
            var printer = Ipp.Request(Ipp.GetPrinterAttributes, Name).FirstOrDefault()
                ?? throw new InvalidOperationException("Printer not found: " + Name);
            QueueStatus = ToQueueStatus(Ipp.Int(printer, "printer-state"), Ipp.Str(printer, "printer-state-reasons"));
            jobs = ReadJobs();
        }

        public PrintJobInfoCollection GetPrintJobInfoCollection()
        {
            return new PrintJobInfoCollection(ReadJobs());
        }

        private List<PrintSystemJobInfo> ReadJobs()
        {
            return Ipp.Request(Ipp.GetJobs, Name).Where(j => j.ContainsKey("job-id"))
                .Select((j, i) => new PrintSystemJobInfo(j, i + 1)).ToList();
        }

        /// <summary>
        /// printer-state 3 idle, 4 processing, 5 stopped, plus a flag for each known state reason
        /// ("media-jam-error" and "media-jam" both give PaperJam); another "-error" reason gives
        /// Error.
        /// </summary>
        private static PrintQueueStatus ToQueueStatus(int state, string reasons)
        {
            var status = state == 4 ? PrintQueueStatus.Printing : state == 5 ? PrintQueueStatus.Paused : PrintQueueStatus.None;
            foreach (var reason in (reasons ?? "").Split(','))
            {
                var name = reason.Replace("-error", "").Replace("-warning", "").Replace("-report", "");
                switch (name)
                {
                    case "none": case "": break;
                    case "media-empty": case "media-needed": status |= PrintQueueStatus.PaperOut; break;
                    case "media-jam": status |= PrintQueueStatus.PaperJam; break;
                    case "toner-low": case "marker-supply-low": status |= PrintQueueStatus.TonerLow; break;
                    case "toner-empty": case "marker-supply-empty": status |= PrintQueueStatus.NoToner; break;
                    case "door-open": case "cover-open": status |= PrintQueueStatus.DoorOpen; break;
                    case "offline": case "shutdown": status |= PrintQueueStatus.Offline; break;
                    case "paused": status |= PrintQueueStatus.Paused; break;
                    case "output-area-full": status |= PrintQueueStatus.OutputBinFull; break;
                    case "connecting-to-device": status |= PrintQueueStatus.Initializing; break;
                    default:
                        if (reason.EndsWith("-error")) status |= PrintQueueStatus.Error;
                        break;
                }
            }
            return status;
        }
    }

    /// <summary>An unfinished job of a queue, as CUPS lists it.</summary>
    public class PrintSystemJobInfo
    {
        internal PrintSystemJobInfo(Dictionary<string, string> job, int position)
        {
            Name = Ipp.Str(job, "job-name");
            JobStatus = ToJobStatus(Ipp.Int(job, "job-state"));
            NumberOfPages = Ipp.Int(job, "job-impressions");
            NumberOfPagesPrinted = Ipp.Int(job, "job-impressions-completed");
            PositionInPrintQueue = position;
            TimeJobSubmitted = DateTimeOffset.FromUnixTimeSeconds(Ipp.Int(job, "time-at-creation")).UtcDateTime;
        }

        public string Name { get; }
        public PrintJobStatus JobStatus { get; }
        public int NumberOfPages { get; }
        public int NumberOfPagesPrinted { get; }
        public int PositionInPrintQueue { get; }
        /// <summary>UTC, as the real class gives it.</summary>
        public DateTime TimeJobSubmitted { get; }

        /// <summary>job-state 3 pending, 4 held, 5 processing, 6 stopped, 7 canceled, 8 aborted, 9 completed.</summary>
        private static PrintJobStatus ToJobStatus(int state)
        {
            switch (state)
            {
                case 4: return PrintJobStatus.Paused;
                case 5: return PrintJobStatus.Printing;
                case 6: return PrintJobStatus.Blocked;
                case 7: return PrintJobStatus.Deleted;
                case 8: return PrintJobStatus.Error;
                case 9: return PrintJobStatus.Completed;
                default: return PrintJobStatus.None;
            }
        }
    }

    public class PrintJobInfoCollection : IEnumerable<PrintSystemJobInfo>
    {
        private readonly List<PrintSystemJobInfo> jobs;

        internal PrintJobInfoCollection(List<PrintSystemJobInfo> jobs)
        {
            this.jobs = jobs;
        }

        public IEnumerator<PrintSystemJobInfo> GetEnumerator() => jobs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [Flags]
    public enum PrintQueueStatus
    {
        None = 0x0,
        Paused = 0x1,
        Error = 0x2,
        PendingDeletion = 0x4,
        PaperJam = 0x8,
        PaperOut = 0x10,
        ManualFeed = 0x20,
        PaperProblem = 0x40,
        Offline = 0x80,
        IOActive = 0x100,
        Busy = 0x200,
        Printing = 0x400,
        OutputBinFull = 0x800,
        NotAvailable = 0x1000,
        Waiting = 0x2000,
        Processing = 0x4000,
        Initializing = 0x8000,
        WarmingUp = 0x10000,
        TonerLow = 0x20000,
        NoToner = 0x40000,
        PagePunt = 0x80000,
        UserIntervention = 0x100000,
        OutOfMemory = 0x200000,
        DoorOpen = 0x400000,
        ServerUnknown = 0x800000,
        PowerSave = 0x1000000
    }

    [Flags]
    public enum PrintJobStatus
    {
        None = 0x0,
        Paused = 0x1,
        Error = 0x2,
        Deleting = 0x4,
        Spooling = 0x8,
        Printing = 0x10,
        Offline = 0x20,
        PaperOut = 0x40,
        Printed = 0x80,
        Deleted = 0x100,
        Blocked = 0x200,
        UserIntervention = 0x400,
        Restarted = 0x800,
        Completed = 0x1000,
        Retained = 0x2000
    }
}
