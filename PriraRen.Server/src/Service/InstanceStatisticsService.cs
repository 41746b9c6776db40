/*
 * Computes usage figures from the user table and stores and reads back activity snapshots. User
 * counts are distinct non-null customer numbers or emails, and active counts compare each user's
 * LastAction, set by BenutzerService.UpdateLastAction, with a cut-off time. Snapshot rows are
 * saved as given and read back as ActivityDto lists filtered by an optional time range. Queries
 * that call AsEnumerable load the whole table and filter in memory.
 */
using PriraRen.Server.ContentModel;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraRen.Server.Service
{
    public class ActivityDto
    {
        public int ActiveUsers { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
    public class InstanceStatisticsService
    {
        private readonly IApplicationDbContext _context;

        public InstanceStatisticsService(IApplicationDbContext context)
        {
            _context = context;
        }

        public int GetCountKundennummer()
        {
            return _context.Benutzers.Where(b => b.Kundennummer != null).Select(b => b.Kundennummer).Distinct().Count();
        }

        public int GetCountUsers()
        {
            return _context.Benutzers.Where(b => b.Email != null).Select(b => b.Email).Distinct().Count();
        }

        /// <summary>
        /// Counts distinct emails among users acting in the last ten minutes, local time; null
        /// counts as one value. Example: active users with "a", "a" and null give 2.
        /// </summary>
        public int GetCountActiveUsers()
        {
            var before10Minutes = DateTimeOffset.Now.AddMinutes(-10);
            return _context.Benutzers.AsEnumerable()
                .Where(b => b.LastAction > before10Minutes)
                .Select(b => b.Email)
                .Distinct()
                .Count();
        }

        public void SaveActivityEntry(ActivityEntry activityEntry)
        {
            _context.ActivityEntries.Add(activityEntry);
            _context.SaveChanges();
        }

        public void SaveDailyActivityEntry(DailyActivityEntry activityEntry)
        {
            _context.DailyActivityEntries.Add(activityEntry);
            _context.SaveChanges();
        }

        /// <summary>
        /// Both bounds are exclusive, and a missing bound is open, so an entry exactly at from or
        /// to is left out.
        /// </summary>
        public List<ActivityDto> GetActivityHistory(DateTimeOffset? from, DateTimeOffset? to)
        {
            from ??= DateTimeOffset.MinValue;
            to ??= DateTimeOffset.MaxValue;
            return _context.ActivityEntries.AsEnumerable()
                .Where(b => b.Timestamp > from && b.Timestamp < to)
                    .Select(a => new ActivityDto
                    {
                        ActiveUsers = a.CountActiveUsers,
                        Timestamp = a.Timestamp
                    })
                    .ToList();
        }

        /// <summary>
        /// Same filtering as GetActivityHistory, applied to the daily entries.
        /// </summary>
        public List<ActivityDto> GetActiveUsersHistory(DateTimeOffset? from, DateTimeOffset? to)
        {
            from ??= DateTimeOffset.MinValue;
            to ??= DateTimeOffset.MaxValue;
            return _context.DailyActivityEntries.AsEnumerable()
                    .Where(b => b.Timestamp > from && b.Timestamp < to)
                    .Select(a => new ActivityDto
                    {
                        ActiveUsers = a.CountActiveUsers,
                        Timestamp = a.Timestamp
                    })
                    .ToList();
        }

        /// <summary>
        /// Counts users rather than distinct emails, so two accounts with one email count twice.
        /// </summary>
        public int GetYesterdayActiveUsers()
        {
            var yesterday = DateTime.Today.AddDays(-1);
            // Midnight of yesterday, local time. Any activity after that moment counts, including
            // today's.
            var from = new DateTimeOffset(yesterday);
            return _context.Benutzers.AsEnumerable().Count(b => b.LastAction > from);
        }
    }
}
