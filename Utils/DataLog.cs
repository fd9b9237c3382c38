/*
 * Records per-element sensor readings as CSV rows in files under a Datalogs folder, which the
 * constructor creates if missing. Setting Enabled to true opens a new file and writes the header.
 * Setting it to false closes that file. Log writes rows only while enabled, so it must follow
 * enabling.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Utils
{
    public class DataLog
    {
        StreamWriter? writer;
        readonly TSensorDes sensor;

        bool enabled = false;
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value != enabled)
                {
                    if (value)
                    {
                        // Each enable opens a fresh file named from the sensor title and the
                        // current time, so separate logging sessions go to separate files.
                        var file = new FileInfo($"Datalogs/{sensor.Title}_{DateTime.Now.ToString("MMdd_hhmmss_fff")}.csv");
                        writer = file.CreateText();
                        writer.Write("ElementID,BaseLine,count,proxThrethold,touchThrethold,prox,touch\n");
                    }
                    else writer!.Close();
                    enabled = value;
                }
            }
        }

        StringBuilder line = new();
        public DataLog(TSensorDes sensor)
        {
            this.sensor = sensor;
            if (!Directory.Exists("Datalogs")) Directory.CreateDirectory("Datalogs");
        }

        public void Log(List<TElement> eles)
        {
            if (Enabled)
            {
                // The builder is reused across calls and cleared here, so each call writes only
                // the current batch.
                line.Clear();
                // Writes one row per element in list order, matching the header's seven columns,
                // with the Prox and Touch flags written as 1 or 0; an empty list writes nothing.
                foreach (var e in eles) line.AppendFormat("{0},{1},{2},{3},{4},{5},{6}\n", e.Id, e.BaseLine, e.Count, e.ProxThreshold2, e.TouchThreshold2, e.Prox ? 1 : 0, e.Touch ? 1 : 0);
                writer!.Write(line.ToString());
            }
        }
    }
}
