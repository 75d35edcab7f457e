/*
 * A cursor that can be switched on with Activate and off with Deactivate.
 */
namespace com.drarezo.operator112.utils.cursors {
    public interface ICursor {
        void Activate();
        void Deactivate();

    }
}
