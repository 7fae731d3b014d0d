/*
 * Carries a lock message, an unlocked flag and a lock ID, plus an optional continue handler and
 * its argument. These are set only through SetContinueDelegate, so they stay null until it is
 * called.
 */
using UView;

namespace TORLAVAN.Model.Data {
    public sealed class HardlockVO {
        public readonly string message;
        public readonly bool IsUnlocked;
        public readonly string lockID;

        public HardlockVO(string message, bool isUnlocked, string lockID)
        {
            this.message = message;
            this.IsUnlocked = isUnlocked;
            this.lockID = lockID;
        }

        public delegate void ContinueDelegate(object data);
        public ContinueDelegate continueHandler { get; private set; }
        public object continueData{get; private set;}

        public void SetContinueDelegate(ContinueDelegate handler, object data){
            continueHandler = handler;
            continueData = data;
        }
    }
}
