/*
 * Maps rows of the SqlSugar table "dict", each a name, value and note string keyed by an integer
 * id.
 */
using System;
using SqlSugar;

namespace TELVOVIO.OpenCloudPrint.DataAccess.Entities
{
    [SugarTable("dict")]
    public  class DictEntity
    {
           public DictEntity(){


           }
           /// <summary>
           /// Fills only the three text columns; id stays 0 until the database assigns it.
           /// </summary>
           public DictEntity(string name,string value,string note)
           {
               this.name = name;
               this.value = value;
               this.note = note;
           }
           /// <summary>
           /// The id is both primary key and identity, so the database generates it on insert.
           /// </summary>
           [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]

        public int id { get; set; }

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public string name {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public string value {get;set;}

           /// <summary>
           /// Desc:
           /// Default:
           /// Nullable:True
           /// </summary>           
           public string note {get;set;}

    }
}
