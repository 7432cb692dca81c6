// Stand-in for SolidFramework.Plumbing.ProgressTicker of the SolidFramework SDK: the unpacking code
// reports its seasons (whole jobs), episodes (steps) and ticks to it; nothing here shows them.
namespace SolidFramework.Plumbing
{
    public class ProgressTicker
    {
        public int RawLength { get; set; }

        public void StartSeason(string name)
        {
        }

        public void EndSeason()
        {
        }

        public void StartEpisode(string name)
        {
        }

        public void EndEpisode()
        {
        }

        public void RawTick(int progress, bool done)
        {
        }
    }
}
