/*
 * Reads a delimited text file line by line into tuples of column, row, name, info and an optional
 * parameter list. The delimiter is chosen at construction from the acquisition options and mapped
 * through a fixed table to comma, semicolon, tab or space. The constructor only records the path
 * if the file exists. ImportData must run before Configuration holds anything, and each call
 * appends to the same list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Zenlelio.Micro.Diagnostics;
using System;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    ///  The ImportScanData class is used when a valid import file should be read and the position data is stored in a list.
    /// </summary>
    public class ImportScanData
    {
        /// <summary>
        /// Stays empty when the file did not exist, and File.OpenText then throws ArgumentException
        /// for the empty path.
        /// </summary>
        private string importFile = string.Empty;
        private char delimiter = ValidCSVDelimiterCharacters[ScanCSVDelimiterType.Semicolon];

        #region Constructor

        public ImportScanData(string fileName)
        {
            if (File.Exists(fileName))
            {
                importFile = fileName;
            }
            // Overwrites the field initializer. Semicolon is passed as the fallback when the
            // option does not name a known delimiter type.
            delimiter = ValidCSVDelimiterCharacters[PropertyConverter.GetEnumFromString(AcquisitionOptions.ScanCSVDelimiterType, ScanCSVDelimiterType.Semicolon)];

            configuration = new List<Tuple<int, int, string, string, Collection<string>>>();
        }

        #endregion // Constructor

        #region Public Methods
 
        /// <summary>
        /// Nothing is cleared, so calling this twice adds every line again.
        /// </summary>
        public void ImportData()
        {
            using (StreamReader reader = File.OpenText(importFile))
            {
                int indexCounter = 0;

                string line = reader.ReadLine();
                while (line != null)
                {
                    indexCounter++;
                    // The counter is a 1-based line number and also counts lines that are rejected
                    // later.
                    log.InfoFormat("{0}. {1}", indexCounter, line);

                    int columnPosition = 0;
                    int rowPosition = 0;
                    string name = string.Empty;
                    string info = string.Empty;
                    Collection<string> parameterData = null;

                    // Splitting on a single character ignores quoting, and consecutive delimiters
                    // yield empty fields. With the space delimiter, "1  2;x" gives "1", "" and
                    // "2;x".
                    string[] fields = line.Split(delimiter);

                    // At least three fields are required. "3;5;A" becomes column 3, row 5, name
                    // "A", info "" and a null parameter list.
                    if (fields.Length > 2)
                    {
                        // A failed TryParse sets the output to 0, so a non-numeric column or row
                        // silently becomes 0.
                        int.TryParse(fields[0].Trim(), out columnPosition);
                        int.TryParse(fields[1].Trim(), out rowPosition);
                        name = fields[2].Trim();
                        if (fields.Length > 3)
                        {
                            info = fields[3].Trim();
                        }

                        // Fields from the fifth on become parameters. A blank fifth field stops
                        // collection, leaving the list null. After that, blanks are kept:
                        // "1;2;N;I;a;;b" gives a, "" and b, while "1;2;N;I;;x" gives null.
                        for (int i = 4; i < fields.Length; i++)
                        {
                            string parameter = fields[i].Trim();
                            if (i == 4)
                            {
                                if (parameter.Equals(string.Empty))
                                {
                                    break;
                                }
                                parameterData = new Collection<string>();
                            }
                            parameterData.Add(parameter);
                        }

                        Tuple<int, int, string, string, Collection<string>> data = new Tuple<int, int, string, string, Collection<string>>(columnPosition, rowPosition, name, info, parameterData); 
                        configuration.Add(data);
                    }
                    else
                    {
                        // Lines with fewer than three fields, including blank lines, are logged
                        // and skipped without stopping the import.
                        log.Error("Import data line with wrong format found!");
                    }
                    line = reader.ReadLine();
                }
            }
            log.Info("Import of scan configuration data into list finished");
        }

        #endregion // Public Methods

        #region Properties
        
        public List<Tuple<int, int, string, string, Collection<string>>> Configuration
        {
            get { return configuration; }
        }

        internal static IDictionary<ScanCSVDelimiterType, char> ValidCSVDelimiterCharacters
        {
            get
            {
                // The table is built once on first access and then shared by all instances.
                if (validCSVDelimiterCharacters == null)
                {
                    validCSVDelimiterCharacters = new Dictionary<ScanCSVDelimiterType, char>
                                      {
                                          {ScanCSVDelimiterType.Comma, ','},
                                          {ScanCSVDelimiterType.Semicolon, ';'},
                                          {ScanCSVDelimiterType.Tab, '\t'},
                                          {ScanCSVDelimiterType.Space, ' '}
                                      };
                }
                return validCSVDelimiterCharacters;
            }
        }


        #endregion // Properties

        #region Private Members

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanManager));

        private List<Tuple<int, int, string, string, Collection<string>>> configuration;

        private static IDictionary<ScanCSVDelimiterType, char> validCSVDelimiterCharacters;

        #endregion
    }
}
