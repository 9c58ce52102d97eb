/*
 * Static wrappers that build a MySqlCommand from text and a command type, then either fill a
 * DataSet, return the first cell, or run a statement inside a transaction.
 */
using System.Data;
using MySql.Data.MySqlClient;

public class MySqlHelper
{
    public static DataSet ExecuteDataset(MySqlConnection connection, CommandType commandType, string commandText)
    {
        DataSet ds = new DataSet();
        new MySqlDataAdapter(new MySqlCommand(commandText, connection) { CommandType = commandType }).Fill(ds);
        return ds;
    }
    public static object ExecuteScalar(MySqlConnection connection, CommandType commandType, string commandText)
    {
        return new MySqlCommand(commandText, connection) { CommandType = commandType }.ExecuteScalar();
    }
    public static int ExecuteNonQuery(MySqlTransaction transaction, CommandType commandType, string commandText)
    {
        // The command takes its connection from the transaction, so callers pass only the
        // transaction and the statement runs within it.
        return new MySqlCommand(commandText, transaction.Connection, transaction) { CommandType = commandType }.ExecuteNonQuery();
    }
}
