/*
 * Plain book record that the book endpoints receive and return; no attributes constrain its
 * properties.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    /// <summary>
    /// Book entity
    /// </summary>
    public class Book
    {
        public string Id { get; set; }
        public string Author { get; set; }
        public string Title { get; set; }
        public string Genre { get; set; }
        /// <summary>
        /// A double holds amounts such as 10.55 only approximately.
        /// </summary>
        public Double Price { get; set; }
        public DateTime PublishDate { get; set; }
        public string Description { get; set; }
    }
}
