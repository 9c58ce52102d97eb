/*
 * Reads database values, turning null or DBNull into an empty string or zero; otherwise
 * GetInt("42") gives 42 through Convert.ToInt32.
 */
using System;

public class Util
{
    public static string GetString(object obj)
    {
        if (obj == null || obj == DBNull.Value)
            return "";
        return obj.ToString();
    }
    public static int GetInt(object obj)
    {
        if (obj == null || obj == DBNull.Value)
            return 0;
        return Convert.ToInt32(obj);
    }
}
