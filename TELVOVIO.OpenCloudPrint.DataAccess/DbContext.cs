/*
 * Generic SQLite data access that other classes inherit, one instance per entity type. The
 * constructor builds one SqlSugarClient. That client points at a file named data in a Resources
 * folder next to the application, and it opens and closes its connection for each command. Every
 * query, delete, update and insert method passes its call to a new SimpleClient<T> built over that
 * shared client, so the constructor must run before any of them. SQL logging is wired into the
 * client once, and the EnableSqlSugarLog app setting is checked each time a command runs.
 */
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

namespace TELVOVIO.OpenCloudPrint.DataAccess
{
    public class DbContext<T> where T : class, new()
    {
        /// <summary>
        /// Shared by every SimpleClient built by the properties below, so they all use the same
        /// connection settings and log hook.
        /// </summary>
        public SqlSugarClient sqlSugarClient;

        /// <summary>
        /// 资源数据库地址
        /// </summary>
        private string GetResourcesDir
        {
            get
            {
                // The path is worked out again on each read, and the folder is created if it is
                // missing, so SQLite always finds its directory before it opens the file.
                DirectoryInfo TheFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                var path = TheFolder.FullName;
                var resources = path + "\\Resources\\";
                if (!Directory.Exists(resources))
                {
                    Directory.CreateDirectory(resources);
                }
                return resources;
            }
        }

        /// <summary>
        /// 通用提供者
        /// </summary>
        public SimpleClient<T> dbContext
        {
            get
            {
                // Each read builds a new SimpleClient over sqlSugarClient, so no wrapper instance
                // carries over from one method call to the next.
                return new SimpleClient<T>(sqlSugarClient);
            }
        }

        /// <summary>
        /// 字典提供者
        /// </summary>
        public SimpleClient<DictEntity> dictDb
        {
            get
            {
                // Gives direct access to dictionary rows, whatever T this instance was built for.
                return new SimpleClient<DictEntity>(sqlSugarClient);
            }
        }

        /// <summary>
        /// 打印任务
        /// </summary>
        public SimpleClient<PrintJobEntity> print_jobDb
        {
            get
            {
                return new SimpleClient<PrintJobEntity>(sqlSugarClient);
            }
        }


        /// <summary>
        /// 构造
        /// </summary>
        public DbContext()
        {
            // Version=3 selects the SQLite 3 file format for the file named data.
            var connectionStr = @"Data Source =" + Path.Combine(GetResourcesDir, @"data") + ";Version=3";
            sqlSugarClient = new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = connectionStr,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true,
                InitKeyType = InitKeyType.Attribute,
            });
            sqlSugarClient.Aop.OnLogExecuting = (sql, pars) =>
            {
                // Convert.ToBoolean returns false for a missing setting, so logging stays off. A
                // value that is not a boolean string throws FormatException while the command is
                // being logged.
                if (Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["EnableSqlSugarLog"]))
                {
                    // Parameters are turned into a name-to-value dictionary and serialized, so the
                    // values print under the SQL text.
                    Console.WriteLine(sql + Environment.NewLine + sqlSugarClient.Utilities.SerializeObject(pars.ToDictionary(it => it.ParameterName, it => it.Value)));
                    Console.WriteLine();
                }

            };
        }


        #region 通用方法


        #region 查询方法
        public virtual List<T> GetList()
        {
            return dbContext.GetList();
        }

        public virtual List<T> GetList(Expression<Func<T, bool>> whereExpression)
        {
            return dbContext.GetList(whereExpression);
        }
        public virtual List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageModel pageModel)
        {
            return dbContext.GetPageList(whereExpression, pageModel);
        }
        /// <summary>
        /// A null orderByExpression is passed on unchanged, together with the default ascending
        /// order type.
        /// </summary>
        public virtual List<T> GetPageList(Expression<Func<T, bool>> whereExpression, PageModel pageModel, Expression<Func<T, object>> orderByExpression = null, OrderByType orderByType = OrderByType.Asc)
        {
            return dbContext.GetPageList(whereExpression, pageModel, orderByExpression, orderByType);
        }

        /// <summary>
        /// 通过Id获取数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual T GetById(dynamic id)
        {
            // Because id is dynamic, the matching GetById overload on the SimpleClient is chosen
            // at run time.
            return dbContext.GetById(id);
        } 
        #endregion

        #region 删除方法

        /// <summary>
        /// 通过Id删除数据
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public virtual bool Delete(dynamic id)
        {
            return dbContext.Delete(id);
        }

        /// <summary>
        /// 通过实体删除数据
        /// </summary>
        /// <param name="data">数据实体</param>
        /// <returns></returns>
        public virtual bool Delete(T data)
        {
            return dbContext.Delete(data);
        }

        /// <summary>
        /// 通过主键列表删除数据
        /// </summary>
        /// <param name="ids">数据主键</param>
        /// <returns></returns>
        public virtual bool Delete(object[] ids)
        {
            // This builds a single delete with an IN list over the primary key. It returns true
            // when at least one row was removed, so ids that match nothing give false.
            return dbContext.AsDeleteable().In(ids).ExecuteCommand() > 0;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="whereExpression"></param>
        /// <returns></returns>
        public virtual bool Delete(Expression<Func<T, bool>> whereExpression)
        {
            return dbContext.Delete(whereExpression);
        }
        #endregion  

        #region 修改方法
        public virtual bool Update(T obj)
        {
            return dbContext.Update(obj);
        }

        public virtual bool Update(List<T> objs)
        {
            return dbContext.UpdateRange(objs);
        } 
        #endregion

        #region 插入方法
        public virtual bool Insert(T obj)
        {
            return dbContext.Insert(obj);
        }

        public virtual bool Insert(List<T> objs)
        {
            return dbContext.InsertRange(objs);
        } 
        #endregion



        #endregion        


    }
}
