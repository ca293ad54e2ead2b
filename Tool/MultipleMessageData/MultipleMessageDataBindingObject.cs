/*
 * Base binding object for the multiple message data dialogs; Clone returns a new instance and
 * copies no state.
 */
namespace Tool.MultipleMessageData {
    public class MultipleMessageDataBindingObject : BindingObject {
        public override object Clone() {
            return new MultipleMessageDataBindingObject();
        }
    }
}
