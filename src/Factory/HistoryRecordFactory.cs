/*
 * Keeps a per-user playback history as a text file in the application's isolated storage, one
 * record per line with fields joined by a five-bar separator. AddHistoryRecord reads the current
 * list through GetHistoryRecords, removes earlier entries for the same VID, appends the new one
 * and rewrites the whole file, so the file runs from oldest to most recently added.
 * GetHistoryRecords parses each line back into a HistoryRecordInfo, skipping malformed lines, and
 * can return the list newest first. ClearHistoryRecords deletes the file, so later reads start
 * from an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Log;

namespace valvotec.sl.client.Factory
{
    /// <summary>
    /// Holds no state but the file name, so each call opens the store afresh and every instance
    /// works on the same file.
    /// </summary>
    public class HistoryRecordFactory
    {
        /// <summary>
        /// File name inside the per-application user store; every method reads, rewrites or deletes
        /// this one file.
        /// </summary>
        private string _filePath = "HistoryRecordFile.txt";

        /// <summary>
        /// Rewrites the history with historyRecordInfo as its last line. If the store cannot be
        /// opened or written, the IsolatedStorageException is logged and rethrown; other exceptions
        /// are rethrown without logging.
        /// </summary>
        public void AddHistoryRecord(HistoryRecordInfo historyRecordInfo)
        {
            try
            {
                string line = string.Empty;

                // Passing false keeps the file's oldest-to-newest order. Any line that fails to
                // parse is dropped by GetHistoryRecords, so it also disappears from the file on
                // the rewrite below.
                List<HistoryRecordInfo> historyRecords = GetHistoryRecords(false);

                // Entries with the same VID are removed as they are found, so replaying a video
                // moves its record to the end instead of adding a second line. For example, stored
                // VIDs 5, 9, 7 plus a new 9 give 5, 7, 9.
                for (int i = 0; i < historyRecords.Count; i++)
                {
                    if (historyRecords[i].VID == historyRecordInfo.VID)
                    {
                        historyRecords.RemoveAt(i);
                    }
                }


                historyRecords.Add(historyRecordInfo);

                // GetUserStoreForApplication gives the store scoped to this user and application;
                // the nested using blocks dispose writer, stream and store in reverse order.
                using (System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFile
                    = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {

                    // FileMode.Create truncates an existing file, so the list written here
                    // replaces the old contents entirely rather than appending to them.
                    using (IsolatedStorageFileStream isolatedStorageFileStream
                        = new IsolatedStorageFileStream(this._filePath,
                            FileMode.Create,
                            isolatedStorageFile))
                    {
                        using (StreamWriter sw
                            = new StreamWriter(isolatedStorageFileStream))
                        {
                            foreach (var item in historyRecords)
                            {
                                // Field order fixes the column indices the reader expects:
                                // HasProgram at 0, VID at 1, PlayLink at 22, ProgramTitle at 23
                                // and ProgramIndex at 24, 25 fields in all. No field may contain
                                // the separator, since the reader splits by position. Booleans are
                                // written as True or False, which bool.TryParse reads back.
                                line = item.HasProgram +
                                    "|||||" +
                                    item.VID +
                                    "|||||" +
                                    item.Title +
                                    "|||||" +
                                    item.TypeID +
                                    "|||||" +
                                    item.ImgUrl +
                                    "|||||" +
                                    item.CatalogTags +
                                    "|||||" +
                                    item.DirectorTags +
                                    "|||||" +
                                    item.ActTags +
                                    "|||||" +
                                    item.YearTags +
                                    "|||||" +
                                    item.AreaTags +
                                    "|||||" +
                                    item.State +
                                    "|||||" +
                                    item.Note +
                                    "|||||" +
                                    item.Mark +
                                    "|||||" +
                                    item.Bitrate +
                                    "|||||" +
                                    item.ResolutionWidth +
                                    "|||||" +
                                    item.ResolutionHeight +
                                    "|||||" +
                                    item.IsHD +
                                    "|||||" +
                                    item.IsRecommand +
                                    "|||||" +
                                    item.IsNew +
                                    "|||||" +
                                    item.Is3D +
                                    "|||||" +
                                    item.Duration +
                                    "|||||" +
                                    item.CurrentPosition +
                                    "|||||" +
                                    item.PlayLink +
                                    "|||||" +
                                    item.ProgramTitle +
                                    "|||||" +
                                    item.ProgramIndex;

                                // Records without a program leave out ProgramTitle and
                                // ProgramIndex and end with a separator after PlayLink, leaving 23
                                // data fields; the reader then falls back to an empty title and
                                // index 0.
                                if (!item.HasProgram)
                                {
                                    line = item.HasProgram +
                                    "|||||" +
                                    item.VID +
                                    "|||||" +
                                    item.Title +
                                    "|||||" +
                                    item.TypeID +
                                    "|||||" +
                                    item.ImgUrl +
                                    "|||||" +
                                    item.CatalogTags +
                                    "|||||" +
                                    item.DirectorTags +
                                    "|||||" +
                                    item.ActTags +
                                    "|||||" +
                                    item.YearTags +
                                    "|||||" +
                                    item.AreaTags +
                                    "|||||" +
                                    item.State +
                                    "|||||" +
                                    item.Note +
                                    "|||||" +
                                    item.Mark +
                                    "|||||" +
                                    item.Bitrate +
                                    "|||||" +
                                    item.ResolutionWidth +
                                    "|||||" +
                                    item.ResolutionHeight +
                                    "|||||" +
                                    item.IsHD +
                                    "|||||" +
                                    item.IsRecommand +
                                    "|||||" +
                                    item.IsNew +
                                    "|||||" +
                                    item.Is3D +
                                    "|||||" +
                                    item.Duration +
                                    "|||||" +
                                    item.CurrentPosition +
                                    "|||||" +
                                    item.PlayLink +
                                    "|||||";
                                }

                                // WriteLine ends each record with a newline; the reader stops at
                                // the first empty line, so every record must produce a non-empty
                                // line.
                                sw.WriteLine(line);
                            }

                            sw.Close();
                        }
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                LogManager.Ins.DebugLog("IsolatedStorageException: " + ex);
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the history file into records in file order, oldest first, or newest first when
        /// isReverse is true. Lines that are too short or hold an unparsable value are logged and
        /// skipped rather than reported, so callers cannot tell how many rows were lost.
        /// </summary>
        public List<HistoryRecordInfo> GetHistoryRecords(bool isReverse)
        {
            try
            {
                List<HistoryRecordInfo> historyRecords = new List<HistoryRecordInfo>();

                string line = string.Empty;

                using (System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFile
                    = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // With no file yet, as before the first add or after ClearHistoryRecords, the
                    // result is an empty list, not null.
                    if (!isolatedStorageFile.FileExists(this._filePath))
                    {
                        return historyRecords;
                    }

                    using (StreamReader sr = new StreamReader(isolatedStorageFile.OpenFile(this._filePath,
                         FileMode.Open, FileAccess.Read)))
                    {
                        // Loops until ReadLine returns null at end of file or returns an empty
                        // line; an empty line in the middle also stops reading, so any records
                        // after it are ignored.
                        while (true)
                        {
                            line = sr.ReadLine();

                            if (string.IsNullOrEmpty(line))
                            {
                                LogManager.Ins.DebugLog("line为空跳出");
                                break;
                            }

                            string[] fields = util.Splite(line, "|||||");

                            // Fewer than 23 fields means PlayLink at index 22 is missing, so the
                            // line is skipped; both layouts written by AddHistoryRecord carry at
                            // least 23 fields.
                            if (fields.Length < 23)
                            {
                                LogManager.Ins.DebugLog("strTemp.Length的个数为" + fields.Length);
                                continue;
                            }

                            bool hasProgram;
                            // Typed fields are parsed in column order, and the first failure logs
                            // and abandons the whole line with continue, so one bad value drops
                            // the record rather than filling in a default.
                            if (!bool.TryParse(fields[0], out hasProgram))
                            {
                                LogManager.Ins.DebugLog("bool.TryParse(strTemp[0], out hasProgram):" + bool.TryParse(fields[0], out hasProgram));
                                continue;
                            }

                            int channelVID;
                            if (!int.TryParse(fields[1], out channelVID))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[1], out channelVID):"
                                    + int.TryParse(fields[1], out channelVID));
                                continue;
                            }

                            string title = fields[2];

                            int typeID;
                            if (!int.TryParse(fields[3], out typeID))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[3], out typeID):"
                                    + int.TryParse(fields[3], out typeID));
                                continue;
                            }

                            string imgUrl = fields[4];
                            string catalogTags = fields[5];
                            string directorTags = fields[6];
                            string actTags = fields[7];
                            string yearTags = fields[8];
                            string areaTags = fields[9];
                            int state;
                            if (!int.TryParse(fields[10], out state))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[10], out state)");
                                continue;
                            }
                            string note = fields[11];
                            double mark;
                            // Mark, Duration and CurrentPosition are doubles, written with their
                            // default ToString and read back with double.TryParse.
                            if (!double.TryParse(fields[12], out mark))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[12], out mark):");
                                continue;
                            }

                            int bitrate;
                            if (!int.TryParse(fields[13], out bitrate))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[13], out bitrate)");
                                continue;
                            }
                            int resolutionWidth;
                            if (!int.TryParse(fields[14], out resolutionWidth))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[14], out resolutionWidth)");
                                continue;
                            }
                            int resolutionHeight;
                            if (!int.TryParse(fields[15], out resolutionHeight))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[15], out resolutionHeight)");
                                continue;
                            }
                            bool isHD;
                            if (!bool.TryParse(fields[16], out isHD))
                            {
                                LogManager.Ins.DebugLog("bool.TryParse(strTemp[16], out isHD");
                                continue;
                            }
                            bool isRecommand;
                            if (!bool.TryParse(fields[17], out isRecommand))
                            {
                                LogManager.Ins.DebugLog("bool.TryParse(strTemp[17], out isRecommand");
                                continue;
                            }
                            bool isNew;
                            if (!bool.TryParse(fields[18], out isNew))
                            {
                                LogManager.Ins.DebugLog("bool.TryParse(strTemp[18], out isNew");
                                continue;
                            }
                            bool is3D;
                            if (!bool.TryParse(fields[19], out is3D))
                            {
                                LogManager.Ins.DebugLog("bool.TryParse(strTemp[19], out is3D");
                                continue;
                            }
                            double duration;
                            if (!double.TryParse(fields[20], out duration))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[20], out duration):");
                                continue;
                            }
                            double currentPosition;
                            if (!double.TryParse(fields[21], out currentPosition))
                            {
                                LogManager.Ins.DebugLog("int.TryParse(strTemp[21], out currentPosition):");
                                continue;
                            }
                            string playLink = fields[22];

                            // ProgramTitle and ProgramIndex keep these defaults, an empty string
                            // and 0, for records without a program.
                            string programTitle = string.Empty;

                            int programIndex = 0;

                            // Program columns are read only when at least 25 fields exist, so a
                            // 23- or 24-field line, as written for a record without a program,
                            // keeps the defaults; a bad ProgramIndex still drops the line.
                            if (fields.Length > 24)
                            {
                                programTitle = fields[23];

                                if (!int.TryParse(fields[24], out programIndex))
                                {
                                    LogManager.Ins.DebugLog("int.TryParse(strTemp[24], out programIndex");
                                    continue;
                                }
                            }

                            // Arguments follow the HistoryRecordInfo constructor's order, not the
                            // file's: playLink comes third, hasProgram after duration and
                            // currentPosition after programTitle, so a change on either side must
                            // keep them matched.
                            HistoryRecordInfo historyRecord = new HistoryRecordInfo(
                                channelVID,
                                title,
                                playLink,
                                typeID,
                                imgUrl,
                                catalogTags,
                                directorTags,
                                actTags,
                                yearTags,
                                areaTags,
                                state,
                                note,
                                mark,
                                bitrate,
                                resolutionWidth,
                                resolutionHeight,
                                isHD,
                                isRecommand,
                                isNew,
                                is3D,
                                duration,
                                hasProgram,
                                programTitle,
                                currentPosition,
                                programIndex
                                );

                            historyRecords.Add(historyRecord);
                        }

                        // Records are added in file order and AddHistoryRecord puts the newest
                        // last, so reversing yields the most recent first.
                        if (isReverse)
                        {
                            historyRecords.Reverse();
                        }

                        return historyRecords;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the history file if present; afterwards GetHistoryRecords returns an empty list
        /// and the next AddHistoryRecord starts a new file. Exceptions from the store are not
        /// caught here.
        /// </summary>
        public void ClearHistoryRecords()
        {
            using (System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFile
                   = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorageFile.FileExists(this._filePath))
                {
                    isolatedStorageFile.DeleteFile(this._filePath);
                }
            }
        }
    }
}
