/*
 * Carries one schedule load: parsed programs, an error message and raw text, each defaulting to
 * empty.
 */
using System.Collections.Generic;
using TvGuide.Data.TvData;

namespace TvGuide.Data
{
    public class Schedule
    {
        public List<Program> Programs { get; set; } = new List<Program>();
        public string ErrorMessage { get; set; } = string.Empty;
        public string RawData { get; set; } = string.Empty;
    }
}
