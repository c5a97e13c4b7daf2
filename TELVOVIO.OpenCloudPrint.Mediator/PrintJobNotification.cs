/*
 * MediatR notification carrying one print job's fields; PrintJobHandler copies them into a stored
 * entity and a grid row.
 */
using MediatR;
using System;

namespace TELVOVIO.OpenCloudPrint.Mediator
{
    public class PrintJobNotification:INotification
    {
        public string OperationType { get; set; }
        public int? ID { get; set; }
        public string JobID { get; set; }
        /// <summary>
        /// Numeric status, used as an index into PrintJobHandler's label table.
        /// </summary>
        public int? Status { get; set; }
        public int? Num { get; set; }
        public DateTime?  CreateTime { get; set; }
        public string Note { get; set; }
        public string PrintName { get; set; }
        public int? Version { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}
