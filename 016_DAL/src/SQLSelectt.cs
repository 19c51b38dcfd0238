/*
 * Loads the device list by matching each tblDevices column to a Device_DB property of the same
 * name and converting the stored value to that property's type. Then, on the same connection, it
 * adds each device's event codes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AccessControlViewModel;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLSelectt
    {
        /// <summary>
        /// Reads every row of tblDevices; each column fills the Device_DB property of the same name.
        /// </summary>
        public static List<Device_DB> GetAllDevicesFromTblDevices()
        {
            List<Device_DB> devices = new List<Device_DB>();
            using (SqliteConnection con = DataBase.Open())
            using (SqliteCommand cmd = DataBase.Command(con, "SELECT * FROM tblDevices ORDER BY Id"))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Device_DB device = new Device_DB();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // GetProperty matches the name exactly. Columns with no such property, and
                        // NULL values, are skipped, so the property keeps its Device_DB default.
                        PropertyInfo property = typeof(Device_DB).GetProperty(reader.GetName(i));
                        if (property == null || reader.IsDBNull(i))
                        {
                            continue;
                        }
                        // Nullable properties are converted to their underlying type.
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        object value = reader.GetValue(i);
                        if (type.IsEnum)
                        {
                            // Enums are built from the stored integer.
                            value = Enum.ToObject(type, Convert.ToInt64(value));
                        }
                        else if (type == typeof(DateTime))
                        {
                            // Dates stored as text are parsed with the invariant culture.
                            value = DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            value = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        property.SetValue(device, value);
                    }
                    devices.Add(device);
                }
                // Event lists are filled only after every device exists, because rows are matched
                // to devices by Id.
                FillDeviceEventLists(con, devices);
            }
            return devices;
        }
    }
}
