/*
 * Reads and writes rows of a Firebird user table named IU1, where each instance holds one user's
 * fields and owns a connection built from the DBPathDef app setting. A user is loaded through the
 * string constructor, which calls SELECTUSERNO and copies the first row into the fields, while
 * Save and Update send those same fields to INSERTUSER and UPDATEUSER. The static helpers create a
 * throwaway instance only to borrow its connection, and use it to list users, delete by id, run
 * caller-supplied statements and count pooled connections. Other static helpers back up and
 * restore the database through the Firebird service API, create an embedded database file, and
 * install the table with its five stored procedures. Methods that open the connection explicitly
 * close it again in a finally block, so an instance is not left connected between calls.
 */
using System;
using System.Linq;
using System.Configuration;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.IO;


namespace FireB
{
    public   class  iU1_Table
    {
        /// <summary>
        /// Holds the USERNAME column; it is exposed through the FName property, not a property of
        /// its own name.
        /// </summary>
        private string _UserName;
        private int _Uid;
        private int _Field;
        private int _Autono;
        private string _FNAME;
        private string _LNAME;
        private string _SNAME;
        private string _PHONE;
        private string _MOB;
        private string _EMAIL;
         /// <summary>
         /// Photo bytes wrapped in a stream; Save and Update send its ToArray contents, or null
         /// when no image was set.
         /// </summary>
         private MemoryStream _img;
  


        /// <summary>
        /// Read once, when the class is first used; a missing DBPathDef key makes ToString throw on
        /// null, and that surfaces as a type initialization failure.
        /// </summary>
        static string connstring = ConfigurationManager.AppSettings["DBPathDef"].ToString();

     

        static string  connstring1 = ConfigurationManager.AppSettings["DBPathDef1"].ToString();

        

        public   void OpenCon()
        {

            cnn.Open(); 

         }
        public   void CloseCon()
        {

              cnn.Close();

        }

  
        /// <summary>
        /// Each instance gets its own unopened connection on connstring, so static helpers can
        /// borrow one just by constructing an instance.
        /// </summary>
        public FbConnection cnn = new FbConnection(connstring);

       public iU1_Table()
        {
 
        }
#region   Methods

        /// <summary>
        /// Returns every IU1 row from SELECTUSER as a DataTable; that procedure has no IMG output,
        /// so the table has no image column.
        /// </summary>
        public static DataTable  iU1_TableD()
        {
            try
            {

             iU1_Table table = new iU1_Table();
             table.OpenCon();
                DataTable dataTable = new DataTable();
                FbDataAdapter dataAdapter = new FbDataAdapter();
              
                 FbCommand command = new FbCommand("SELECTUSER", table.cnn);
                 command.CommandType = CommandType.StoredProcedure;

                dataAdapter.SelectCommand = command;
                 // The finally block closes the connection even when Fill throws, before the
                 // exception reaches the outer catch.
                 try { dataAdapter.Fill(dataTable); }
                 finally { table.CloseCon(); }
                return   dataTable;
            }
            catch (Exception ex)
            {
                throw ex;

            }

        }
       /// <summary>
       /// Loads one user by id; the string goes through Convert.ToInt32, so non-numeric text throws
       /// and null becomes 0. The connection is never opened here because the adapter opens a
       /// closed connection for Fill and closes it afterwards. When no row matches, every field
       /// keeps its default.
       /// </summary>
       public  iU1_Table (string _uids)
        {
            try
            {

             
                DataSet dataset = new DataSet();
                FbDataAdapter dataAdapter = new FbDataAdapter();
                 
                FbCommand command = new FbCommand("SELECTUSERNO", cnn);
                command.Parameters.Add("@ID", FbDbType.Integer).Value =Convert.ToInt32(_uids);

                command.CommandType = CommandType.StoredProcedure;

                dataAdapter.SelectCommand = command;
                dataAdapter.Fill(dataset, "tab");

                // Only the first row is used; AUTONO is the primary key, so at most one row can
                // match.
                if (dataset.Tables[0].Rows.Count > 0)
                {

                    DataRow dr = dataset.Tables[0].Rows[0];


                    // Each column is copied only when it is not DBNull, because casting DBNull to
                    // string would throw.
                    if (!dr["USERNAME"].Equals(DBNull.Value) ) this.FName = ((string)dr["USERNAME"]);
                    if (!dr["FNAME"].Equals(DBNull.Value)) this.FNAME = ((string)dr["FNAME"]);
                    if (!dr["LNAME"].Equals(DBNull.Value)) this.LNAME = ((string)dr["LNAME"]);
                    if (!dr["SNAME"].Equals(DBNull.Value)) this.SNAME = ((string)dr["SNAME"]);
                    if (!dr["PHONE"].Equals(DBNull.Value)) this.PHONE = ((string)dr["PHONE"]);
                    if (!dr["MOB"].Equals(DBNull.Value)) this.MOB = ((string)dr["MOB"]);

             
                    // A BLOB arrives as a byte array; wrapping it gives a stream at position 0
                    // that Image exposes.
                    if (!dr["IMG"].Equals(DBNull.Value))
                    {

                    byte[] image = (byte[])dr["IMG"];
                    MemoryStream memo = new MemoryStream(image);
                    this.Image = memo;
                    }
               
                    if (!dr["FNAME"].Equals(DBNull.Value)) this.FNAME = ((string)dr["FNAME"]);
                    if (!dr["EMAIL"].Equals(DBNull.Value)) this.EMAIL = ((string)dr["EMAIL"]);


                    // AUTONO is converted without a DBNull check, since the identity key is always
                    // filled.
                    this.AutoNo = Convert.ToInt32(dr["AUTONO"]);


                }




            }
            catch (Exception ex)
            {
                throw ex;

            }
        }

       
    

        /// <summary>
        /// Inserts the current fields as a new row through INSERTUSER; the database assigns AUTONO,
        /// and this method does not read it back into AutoNo.
        /// </summary>
        public void Save()
                   {

                       byte[] bytes = null;

                       try
                       {
                           FbCommand command = new FbCommand("INSERTUSER", cnn);
                           command.CommandType = CommandType.StoredProcedure;

                           command.Parameters.Add("@USERNAME", FbDbType.VarChar).Value = this._UserName;
                                          
                           command.Parameters.Add("@F_NAME", FbDbType.VarChar).Value = _FNAME;
                           command.Parameters.Add("@L_NAME", FbDbType.VarChar).Value = _LNAME;
                           command.Parameters.Add("@S_NAME", FbDbType.VarChar).Value = _SNAME;
                           command.Parameters.Add("@PHONE", FbDbType.VarChar).Value = _PHONE;
                           command.Parameters.Add("@MOB", FbDbType.VarChar).Value = _MOB;
                           command.Parameters.Add("@EMAIL", FbDbType.VarChar).Value = _EMAIL;

                           // ToArray copies the whole buffer regardless of the stream's Position,
                           // so a stream that has already been read still saves in full.
                           if (this._img !=null)  bytes = this._img.ToArray();
                               
                           command.Parameters.Add("@IMG", FbDbType.Binary).Value = bytes;
                           // command.Connection is this instance's cnn, which is opened only for
                           // this one call and closed in the finally block.
                           command.Connection.Open();
                           try { command.ExecuteNonQuery(); }
                           finally { command.Connection.Close(); }

                       }
                       catch (Exception ex)
                       {
                           throw ex;

                       }
                   }

        /// <summary>
        /// Overwrites every column of the row whose AUTONO equals AutoNo, so AutoNo must come from
        /// a load or be set first. A null image clears IMG.
        /// </summary>
        public void Update()
        {
            byte[] bytes = null;
            try
            {


                FbCommand command = new FbCommand("UPDATEUSER", cnn);
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add("@USERNAME", FbDbType.VarChar).Value = this._UserName;
 
                command.Parameters.Add("@F_NAME", FbDbType.VarChar).Value = _FNAME;
                command.Parameters.Add("@L_NAME", FbDbType.VarChar).Value = _LNAME;
                command.Parameters.Add("@S_NAME", FbDbType.VarChar).Value = _SNAME;
                command.Parameters.Add("@PHONE", FbDbType.VarChar).Value = _PHONE;
                command.Parameters.Add("@MOB", FbDbType.VarChar).Value = _MOB;
                command.Parameters.Add("@EMAIL", FbDbType.VarChar).Value = _EMAIL;

                command.Parameters.Add("@ID", FbDbType.Integer).Value = _Autono;

                if (this._img != null) bytes = this._img.ToArray();
                // The name @EMP_IMG matches the UPDATEUSER parameter, whereas INSERTUSER calls its
                // image parameter IMG.
                command.Parameters.Add("@EMP_IMG", FbDbType.Binary).Value = bytes;
 

                command.Connection.Open();

                try { command.ExecuteNonQuery(); }
                finally { command.Connection.Close(); }


            }


            catch (Exception ex)
            {
                throw ex;

            }

        }
             
        /// <summary>
        /// Removes the row whose AUTONO equals the given id, using a fresh instance's connection;
        /// an id that matches no row deletes nothing and raises no error.
        /// </summary>
        public static void Delete(string  _id)
        {



            iU1_Table table = new iU1_Table();
            try
            {


                FbCommand command = new FbCommand("DELETEUSER", table.cnn);
                command.Parameters.Add("@ID", FbDbType.Integer).Value = _id;
    


                command.CommandType = CommandType.StoredProcedure;

                 
                 command.Connection.Open();

                 try { command.ExecuteNonQuery (); }
                 finally { command.Connection.Close(); }

                  

            }


            catch (Exception ex)
            {
                throw ex;

            }


        }

        
     
        /// <summary>
        /// Executes the given statement text exactly as passed, on a fresh connection; the scalar
        /// result is discarded.
        /// </summary>
        public static  void  AddField(string _string)
        {
           
            try
            {


               iU1_Table table = new iU1_Table();
                table.OpenCon();
 
                FbCommand command = new FbCommand(_string, table.cnn);
 

                try { command.ExecuteScalar (); }
                finally { table.CloseCon(); }
                           

            
            }



            catch (Exception ex)
            {
            throw ex;


             }
         }

        /// <summary>
        /// Same steps as AddField: the text is run unchanged and the connection is closed in the
        /// finally block.
        /// </summary>
        public static void DropField(string _string)
        {

            try
            {
                
                iU1_Table table = new iU1_Table();
                table.OpenCon();

                 FbCommand command = new FbCommand(_string, table.cnn);

                try { command.ExecuteScalar (); }
                finally { table.CloseCon(); }
            
            }

            catch (Exception ex)
            {
            throw ex;
            }
        }

        /// <summary>
        /// Backs up the database named in connstring to the given path, upper-cased first; it runs
        /// through the service API, so no FbConnection is opened.
        /// </summary>
        public static void BackUp(string _Pstring)
            {

            try
            {

                FirebirdSql.Data.Services.FbBackup backupSvc = new FirebirdSql.Data.Services.FbBackup();

                backupSvc.BackupFiles.Add(new FirebirdSql.Data.Services.FbBackupFile(_Pstring.ToUpper (),12485));
                // database connection
                backupSvc.ConnectionString = connstring;
                backupSvc.Execute();
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }
          


 
    /// <summary>
    /// Creates an empty database with the embedded server; the relative file name resolves against
    /// the process working directory. Any existing file of that name is deleted first, so its data
    /// is lost.
    /// </summary>
    public  static  void  CreateData()
     {
                     FbConnectionStringBuilder cb = new FbConnectionStringBuilder();
                     cb.ServerType  = FbServerType.Embedded ;
                     cb.Database     = "CRM.fdb";
                     cb.UserID       = "SYSDBA";
                     cb.Password     = "<password>";
 

                     if (System.IO.File.Exists(cb.Database))
                     {
                         System.IO.File.Delete(cb.Database);
                     }

                     FbConnection.CreateDatabase(cb.ToString());


}
        /// <summary>
        /// Restores the given backup file over the database in connstring; the Replace flag lets
        /// the restore overwrite the existing file.
        /// </summary>
        public static void  ReStore (string _Pstring)
    {
          try
           {
                // Pooled connections from this process would keep the database open while the
                // restore replaces it, so they are cleared first.
                FirebirdSql.Data.FirebirdClient.FbConnection.ClearAllPools();

                FirebirdSql.Data.Services.FbRestore restoreSvc   = new FirebirdSql.Data.Services.FbRestore();

                restoreSvc.BackupFiles.Add(new FirebirdSql.Data.Services.FbBackupFile(_Pstring.ToUpper (), 12485));
                // settings
                restoreSvc.Options = FirebirdSql.Data.Services.FbRestoreFlags.Replace;
                restoreSvc.Verbose = false;
                // database connection

                restoreSvc.ConnectionString = connstring;
                restoreSvc.Execute();

            }




            catch (Exception ex)
            {
            throw ex;
            }
      }
       
    
    /// <summary>
    /// Reports, as a string, how many pooled connections exist for the DBPathDef connection string;
    /// constructing the instance does not open it.
    /// </summary>
    public  static string 
    Connection()
        
          {
              try
              {

                  iU1_Table table = new iU1_Table();
                  return FbConnection.GetPooledConnectionCount(table.cnn).ToString();
               
            }


         catch(Exception ee )
         { 
               throw ee;

          }

       }

    /// <summary>
    /// Installs the IU1 table and its five procedures on the DBPathDef database. The table comes
    /// first because each procedure references it. The first failing statement, for example CREATE
    /// TABLE on a database that already has IU1, ends the loop silently: later statements are
    /// skipped and the connection is still closed.
    /// </summary>
    public static void CreateUser()
    {
        iU1_Table table = new iU1_Table();
        try
        {
            table.OpenCon();

            foreach (string sql in new string[] {
                "CREATE TABLE IU1 (AUTONO INTEGER GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY, USERNAME VARCHAR(50), " +
                    "FNAME VARCHAR(50), LNAME VARCHAR(50), SNAME VARCHAR(50), PHONE VARCHAR(30), MOB VARCHAR(30), " +
                    "EMAIL VARCHAR(100), IMG BLOB SUB_TYPE 0)",
                "CREATE PROCEDURE SELECTUSER RETURNS (AUTONO INTEGER, USERNAME VARCHAR(50), FNAME VARCHAR(50), " +
                    "LNAME VARCHAR(50), SNAME VARCHAR(50), PHONE VARCHAR(30), MOB VARCHAR(30), EMAIL VARCHAR(100)) AS BEGIN " +
                    "FOR SELECT AUTONO, USERNAME, FNAME, LNAME, SNAME, PHONE, MOB, EMAIL FROM IU1 " +
                    "INTO :AUTONO, :USERNAME, :FNAME, :LNAME, :SNAME, :PHONE, :MOB, :EMAIL DO SUSPEND; END",
                "CREATE PROCEDURE SELECTUSERNO (ID INTEGER) RETURNS (AUTONO INTEGER, USERNAME VARCHAR(50), FNAME VARCHAR(50), " +
                    "LNAME VARCHAR(50), SNAME VARCHAR(50), PHONE VARCHAR(30), MOB VARCHAR(30), EMAIL VARCHAR(100), " +
                    "IMG BLOB SUB_TYPE 0) AS BEGIN " +
                    "FOR SELECT AUTONO, USERNAME, FNAME, LNAME, SNAME, PHONE, MOB, EMAIL, IMG FROM IU1 WHERE AUTONO = :ID " +
                    "INTO :AUTONO, :USERNAME, :FNAME, :LNAME, :SNAME, :PHONE, :MOB, :EMAIL, :IMG DO SUSPEND; END",
                "CREATE PROCEDURE INSERTUSER (USERNAME VARCHAR(50), F_NAME VARCHAR(50), L_NAME VARCHAR(50), " +
                    "S_NAME VARCHAR(50), PHONE VARCHAR(30), MOB VARCHAR(30), EMAIL VARCHAR(100), IMG BLOB SUB_TYPE 0) AS BEGIN " +
                    "INSERT INTO IU1 (USERNAME, FNAME, LNAME, SNAME, PHONE, MOB, EMAIL, IMG) " +
                    "VALUES (:USERNAME, :F_NAME, :L_NAME, :S_NAME, :PHONE, :MOB, :EMAIL, :IMG); END",
                "CREATE PROCEDURE UPDATEUSER (USERNAME VARCHAR(50), F_NAME VARCHAR(50), L_NAME VARCHAR(50), " +
                    "S_NAME VARCHAR(50), PHONE VARCHAR(30), MOB VARCHAR(30), EMAIL VARCHAR(100), ID INTEGER, " +
                    "EMP_IMG BLOB SUB_TYPE 0) AS BEGIN " +
                    "UPDATE IU1 SET USERNAME = :USERNAME, FNAME = :F_NAME, LNAME = :L_NAME, SNAME = :S_NAME, " +
                    "PHONE = :PHONE, MOB = :MOB, EMAIL = :EMAIL, IMG = :EMP_IMG WHERE AUTONO = :ID; END",
                "CREATE PROCEDURE DELETEUSER (ID INTEGER) AS BEGIN DELETE FROM IU1 WHERE AUTONO = :ID; END" })
            {
                // Each statement runs on the connection opened above; nothing is committed or
                // checked here beyond ExecuteNonQuery throwing.
                FbCommand command = new FbCommand(sql, table.cnn);
                command.ExecuteNonQuery();
            }
        }
        catch (Exception)
        {

        }
        finally
        {
            table.CloseCon();
        }

    }

#endregion 

#region Properties

    public string FName
    {
        get { return _UserName; }
        set { _UserName  = value; }
    }
    public int Uid
    {
        get { return _Uid; }
        set { _Uid = value; }
    }
    public   int Field
    {
        get { return _Field; }
        set { _Field = value; }
    }
    public int  AutoNo
    {
        get { return _Autono; }
        set { _Autono = value; }
    }

    /// <summary>
    /// A null assignment stores a single space, so after any set the getter never returns null;
    /// LNAME, SNAME, PHONE, MOB and EMAIL below follow the same rule.
    /// </summary>
    public string FNAME
    {
        get { return _FNAME; }
        set { if (value == null)_FNAME = " "; else 
        _FNAME = value; }
    }

    public string LNAME 
    {
        get { return _LNAME; }
        set { if (value == null) _LNAME = " "; else 
        _LNAME = value; }
    }

    public string SNAME 
    {
        get { return _SNAME; }
        set { if (value == null) _SNAME = " "; else 
        _SNAME = value; }
    }

    public string PHONE 
    {
        get { return _PHONE; }
        set { if (value == null) _PHONE = " "; else 
        _PHONE = value; }
    }




    public string  MOB
    {
        get { return _MOB; }
        set { if (value == null) _MOB = " "; else 
        _MOB = value; }
    }




    public string EMAIL
    {
        get { return _EMAIL; }
        set { if (value == null) _EMAIL = " "; else 
        _EMAIL = value; }
    }

 
    /// <summary>
    /// The stream is stored by reference, so later writes to it by the caller change what Save or
    /// Update will send.
    /// </summary>
    public MemoryStream Image
    {
            get { return _img; }
            set { _img = value; }
    }

#endregion
    }
}
