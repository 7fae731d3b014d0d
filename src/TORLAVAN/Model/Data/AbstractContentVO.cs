
namespace TORLAVAN.Model.Data
{
    /// <summary>
    /// Base for content view data. Only subclasses can set the scene.
    /// </summary>
    public abstract class AbstractContentVO
    {
        /// <summary>The scene which is associated with the content</summary>
        public string scene { get; protected set; }

        protected AbstractContentVO()
        {
        }
    }
}
