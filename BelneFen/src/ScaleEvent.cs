/*
 * Carries an EScaleEventType value as event data, set at construction and read-only through Type.
 */
namespace BelneFen {
	using System;
  internal class ScaleEvent : EventArgs {
    private EScaleEventType type;

    public ScaleEvent(EScaleEventType type) {
      this.type = type;
    }

    public EScaleEventType Type {
      get { return type; }
    }
  }
}
