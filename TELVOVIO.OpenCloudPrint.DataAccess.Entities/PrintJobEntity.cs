using System;
using SqlSugar;

namespace TELVOVIO.OpenCloudPrint.DataAccess.Entities
{
    /// <summary>
    /// Maps to the print_job table through SqlSugar; property names are the column names, so
    /// renaming a property renames the column it reads and writes.
    /// </summary>
    [SugarTable("print_job")]
    public  class PrintJobEntity
    {
           /// <summary>
           /// Parameterless constructor kept so SqlSugar can create instances when reading rows.
           /// </summary>
           public PrintJobEntity()
           {


           }
                ///<summary>
                ///id
                ///Desc:主键
                ///Default:
                ///Nullable:True
                ///</summary>           
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
           public int? id {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public string job_id {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? status {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public string print_name {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? num {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public DateTime? create_time {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public DateTime? update_time {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public int? version {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public string note {get;set;}

    }
}
