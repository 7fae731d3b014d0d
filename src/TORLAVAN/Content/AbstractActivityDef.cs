/*
 * Abstract marker types for activity definitions and for presentation activity definitions.
 */
using TORLAVAN.Model.Data;
namespace TORLAVAN.Content {
public abstract class AbstractActivityDef : AbstractContentVO { }
public abstract class AbstractPresentationActivityDef : AbstractActivityDef { }
}
