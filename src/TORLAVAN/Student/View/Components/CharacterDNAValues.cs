/*
 * Plain value struct holding five float shape values; CharacterEditor builds it from its sliders
 * and sends it through BodyProportionsChangedEvent.
 */
namespace TORLAVAN.Student.View.Components
{
    public struct CharacterDNAValues
    {
        public float body;
        public float arm;
        public float leg;
        public float jaw;
        public float belly;

        /// <summary>
        /// Arguments map by position, so callers must pass them in body, arm, leg, jaw, belly
        /// order.
        /// </summary>
        public CharacterDNAValues(float body, float arm, float leg, float jaw, float belly)
        {
            this.body = body;
            this.arm = arm;
            this.leg = leg;
            this.jaw = jaw;
            this.belly = belly;
        }
    }
}
