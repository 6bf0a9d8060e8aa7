/*
 * Extends DataHelper for the Gantt control so that the key of the most recently inserted row can
 * be read back. When connecting to data, it subscribes to the Inserted event of a SqlDataSource or
 * an ObjectDataSource. Each handler stores the new key in lastInsertedId, which GetLastInsertedId
 * returns.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Common;
using DevExpress.Web.Internal;
using System.Web.UI.WebControls.WebParts;
namespace DevExpress.Web.ASPxGantt.Internal {
	public class GanttDataHelper : DataHelper {
		object lastInsertedId;
		public GanttDataHelper(ASPxGantt control, string name)
			: base(control, name) {
		}
		ASPxGantt DataControl { get { return (ASPxGantt)Control; } }
		protected override void ConnectToData() {
			base.ConnectToData();
			IDataSource actualDataSource = GetActualDataSource();
			SqlDataSource sqlDataSource = actualDataSource as SqlDataSource;
			if(sqlDataSource != null) {
				sqlDataSource.Inserted += new SqlDataSourceStatusEventHandler(OnSqlDataSourceInserted);
			}
			ObjectDataSource objectDataSource = actualDataSource as ObjectDataSource;
			if(objectDataSource != null) {
				objectDataSource.Inserted += new ObjectDataSourceStatusEventHandler(OnObjectDataSourceInserted);
			}
		}
		IDataSource GetActualDataSource() {
			IDataSource dataSource = GetDataSource();
			// A ReadOnlyDataSource wrapper is bypassed so the handlers attach to the underlying
			// data source object.
			if(dataSource is ReadOnlyDataSource)
				return DataSource as IDataSource;
			return dataSource;
		}
		void OnObjectDataSourceInserted(object sender, ObjectDataSourceStatusEventArgs e) {
			// The return value of the insert method is taken as the new key.
			lastInsertedId = e.ReturnValue;
		}
		void OnSqlDataSourceInserted(object sender, SqlDataSourceStatusEventArgs e) {
			// The insert command's own connection is reused, so the identity query runs in the
			// same session as the insert.
			DbConnection connection = e.Command.Connection;
			DbCommand cmd = connection.CreateCommand();
			cmd.CommandText = "SELECT @@IDENTITY";
			lastInsertedId = cmd.ExecuteScalar();
		}
		public object GetLastInsertedId() {
			return lastInsertedId;
		}
	}
}
