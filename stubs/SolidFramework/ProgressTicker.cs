// Stand-in for SolidFramework.Plumbing.ProgressTicker of the SolidFramework SDK: counts the
// seasons (whole jobs), episodes (steps) and ticks reported by the unpacking code.
namespace SolidFramework.Plumbing
{
    public class ProgressTicker
    {
        public string Season { get; private set; }

        public string Episode { get; private set; }

        public int RawLength { get; set; }

        public int RawProgress { get; private set; }

        public void StartSeason(string name)
        {
            Season = name;
        }

        public void EndSeason()
        {
            Season = null;
        }

        public void StartEpisode(string name)
        {
            Episode = name;
            RawProgress = 0;
        }

        public void EndEpisode()
        {
            Episode = null;
        }

        public void RawTick(int progress, bool done)
        {
            RawProgress = done ? RawLength : progress;
        }
    }
}
