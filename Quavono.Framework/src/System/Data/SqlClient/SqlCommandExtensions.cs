/*
 * Adds shortcuts on SqlCommand that set CommandText and run it, plus ExecuteCount and Exists,
 * which open a reader and dispose it before returning. The overloads without a query run whatever
 * CommandText is already set.
 */
using System.Data.SqlClient;

namespace System.Data.SqlClient
{
	public static class SqlCommandExtensions
	{
		public static int ExecuteNonQuery(this SqlCommand command,string query)
		{
			command.CommandText=query;
			return command.ExecuteNonQuery();
		}
		
		
		public static SqlDataReader ExecuteReader(this SqlCommand command,string query)
		{
			command.CommandText=query;
			return command.ExecuteReader();
		}
		
		
		public static object ExecuteScalar(this SqlCommand command,string query)
		{
			command.CommandText=query;
			return command.ExecuteScalar();
		}
		
		
		public static long ExecuteCount(this SqlCommand command,string query)
		{
			command.CommandText=query;
			using (var reader=command.ExecuteReader())
			{
				if (reader.Read())
				{
					// Reads the first column of the first row, COUNT's 32-bit integer too, as a
					// 64-bit integer; a query that returns no rows gives 0.
					return Convert.ToInt64(reader.GetValue(0));
				}
			}
			
			return 0;
		}
		
		public static long ExecuteCount(this SqlCommand command)
		{
			using (var reader=command.ExecuteReader())
			{
				if (reader.Read())
				{
					return Convert.ToInt64(reader.GetValue(0));
				}
			}
			
			return 0;
		}
		
		
		public static bool Exists(this SqlCommand command,string query)
		{
			command.CommandText=query;
			using (var reader=command.ExecuteReader())
			{
				if (reader.Read())
				{
					// True when the query returns at least one row, whatever its values.
					return true;
				}
			}
			
			return false;
		}
		
		
		public static bool Exists(this SqlCommand command)
		{
			using (var reader=command.ExecuteReader())
			{
				if (reader.Read())
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
