/*
 * Name and age record that the contact endpoints echo back.
 */
using System;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
        public class Contact
        {
            public String Name { get; set; }
            public Int32 Age { get; set; }
        }
    }
