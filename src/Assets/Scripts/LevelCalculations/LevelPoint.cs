/*
 * Holds one level point: an id, per-route back and fore sight arrays, a distance and a height.
 * Each constructor fills a different subset of these fields. Arrays a constructor doesn't set stay
 * null and numbers stay 0, and no constructor sets distance, so callers must know which overload
 * built a point before reading its fields.
 */
namespace Algorithm
{
    public class LevelPoint
    {
        public string id;
        public double[] backSights; //各路线的
        public double[] foreSights;
        public double distance;
        public double height;
        
        public LevelPoint(double[] backSights,
                                          double[] foreSights, 
                                          double height,
                                         string id)
        {
            this.backSights = backSights;
            this.foreSights = foreSights;
            this.height = height;
            this.id = id;
        }

        public LevelPoint(double[] backSights, 
                                         double height, 
                                         string id)
        {
            this.backSights = backSights;
            this.height = height;
            this.id = id;
        }

        /// <summary>
        /// Takes the same parameter types as the overload with back sights, but with height first;
        /// that order is the only thing that tells the two apart.
        /// </summary>
        public LevelPoint(double height,
                                         double[] foreSights, 
                                         string id)
        {
            this.foreSights = foreSights;
            this.height = height;
            this.id = id;
        }
        public LevelPoint(double[] backSights,
                                          double[] foreSights,
                                         string id)
        {
            this.backSights = backSights;
            this.foreSights = foreSights;
            this.id = id;
        }
        public LevelPoint(double[] foreSights,
                                 string id)
        {
            this.foreSights = foreSights;
            this.id = id;
        }

        /// <summary>
        /// Allocates both sight arrays with sightsCount zero entries each, so readings can be
        /// written later by index; a negative count throws.
        /// </summary>
        public LevelPoint(int sightsCount,
                                string id)
        {
            backSights = new double[sightsCount];
            foreSights = new double[sightsCount];
            this.id = id;

        }
    }
}
