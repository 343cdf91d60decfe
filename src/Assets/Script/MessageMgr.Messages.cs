public partial class MessageMgr {
    // box types for showMessageBox (1 normal, 2 reject, 3 confirm, 4 medal)
    public static class MessageType {
        /// <summary>
        /// OK maps to MessageBoxType.OK, and YES_NO maps to MessageBoxType.OK_CANCEL.
        /// </summary>
        public const int OK = MessageBoxType.OK;
        public const int YES_NO = MessageBoxType.OK_CANCEL;
    }

    // indices into g.gl.MessageContent (Data/message), and the server's success keywords
    public static class MessageText {
        /// <summary>
        /// BomberFactoryFuncVC uses FULL_USER_MEDAL here, and uses the literals 43 and 57, which
        /// equal BUILDING_START and BUILDING_DONE.
        /// </summary>
        public const int GAME_END = 2;
        public const int BUILDING_START = 43;
        public const int BUILDING_DONE = 57;
        public const int FULL_USER_MEDAL = 58;
        public const int MAX_BUILDER = 62;
        public const int BUILDING_CANT_UPGRADE = 67;
        public const int BOMBERFACTORY_SELECT = 92;
        public const int CHAT_FAIL = 127;

        /// <summary>
        /// These keywords have the same form as the final reply words the screens check, such as
        /// "produce_bomber_ok".
        /// </summary>
        public const string BUILDING_START_OK = "build_building_ok";
        public const string DEPLOY_ARMORY_UNIT_OK = "deploy_armory_unit_ok";
        public const string BUILDING_DONE_OK = "build_building_done_ok";
    }
}
