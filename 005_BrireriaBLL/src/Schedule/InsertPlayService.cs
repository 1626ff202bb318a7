/*
 * Business-layer service for insert plays on schedules, with add, delete, modify, existence and
 * query operations. Every method returns a fixed result without reading its arguments or any other
 * state. The bool operations return true, and the query operations return a new empty list.
 * Callers get the same result whatever schedule or insert play they pass in, and nothing is stored
 * between calls.
 */
using Brireria.Core.Program.Models;
using System.Collections.Generic;

namespace Brireria.Bll.Schedule
{
    public class InsertPlayService
    {
        public InsertPlayService() { }

        public bool AddInsertPlayToSchedule(InsertPlay insertPlay, string scheduleUuid)
        {
            return true;
        }

        public bool DeleteInsertPlayFromSchedule(string insertPlayUuid, string scheduleUuid)
        {
            return true;
        }

        public bool DeleteAllInsertPlayFromSchedule(string scheduleUuid)
        {
            return true;
        }

        public bool DeleteAllNotExpiredInsertPlayFromSchedule(string scheduleUuid)
        {
            return true;
        }

        public bool IsExistInsertPlayFromSchedule(string scheduleUuid)
        {
            return true;
        }

        public List<InsertPlay> QueryInsertPlaysFromSchedule(string scheduleUuid)
        {
            return new List<InsertPlay>();
        }

        public bool DeleteInsertPlay(string uuid)
        {
            return true;
        }

        public bool ModifyInsertPlay(InsertPlay insertPlay)
        {
            return true;
        }

        public List<InsertPlay> QueryAllInsertPlay()
        {
            return new List<InsertPlay>();
        }
    }
}
