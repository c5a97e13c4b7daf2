using System;
using SqlSugar;

namespace TELVOVIO.OpenCloudPrint.DataAccess.Entities
{
    /// <summary>
    /// Per-printer options in print_options; every option is nullable here even though
    /// PrintOptionsField gives most of them a default of 0.
    /// </summary>
    [SugarTable("print_options")]
    public  class PrintOptionsEntity
    {
           public PrintOptionsEntity(){


           }
            /// <summary>
            /// Identity primary key assigned by the database on insert.
            /// </summary>
            [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]

           public int id {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public string PrinterName {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? OffsetLeft {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? OffsetTop {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? LogoTop {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? LogoBottom {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? DisableAutoPaperSize {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? IsScale {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? ScalePercent {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? WaterOpacity {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public DateTime? TimeStamp {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? LogoGray {get;set;}

    }
}
