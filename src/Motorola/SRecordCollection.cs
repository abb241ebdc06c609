/*
 * Reads a file as UTF-8 lines and parses each one into an S-record, keeping file order. The first
 * invalid line stops reading with a FormatException that names its one-based line number and the
 * path. Blank lines count as invalid, because they are too short to hold a type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class SRecordCollection : List<SRecord>
    {
        public static SRecordCollection Create(string path)
        {
            string[] lines;
            SRecord record;
            SRecordCollection records = new SRecordCollection();

            //Create raw records from path
            lines = File.ReadAllLines(path,Encoding.UTF8);

            for (int i = 0; i < lines.Length; i++)
            {
                if (!SRecord.TryParse(lines[i], out record)) { throw new FormatException(string.Format("Invalid S Record on line {0} in file '{1}'", (i + 1), path)); }
                records.Add(record);
            }

            return records;

        }
    }
}
