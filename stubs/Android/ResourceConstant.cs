// Stand-in for the resource designer class that the Android build generates from src/Resources
// (Resource.designer.cs / _Microsoft.Android.Resource.Designer): one constant per view id
// (@+id/NAME in src/Resources/layout/*.xml) and one per layout file. The app's
// VeldaTro.Britenix.Resource derives from it, and the stand-in's layout inflater maps a layout
// constant back to Resources/layout/NAME.xml and an @+id/NAME back to its Id constant.
// The numeric ids that MessageBox.cs, MultiResponseFragment.cs and NoneFragment.cs use directly
// keep their values here (layouts MessageBoxTitle, MultiResponseLayout, NoneLayout and the ids
// in them).

namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
        public partial class Id
        {
            // aapt resource id: 0x7f030001
            public const int CharacterInput = 2130903041;

            // aapt resource id: 0x7f030002
            public const int DateError = 2130903042;

            // aapt resource id: 0x7f030003
            public const int DateInstructLabel = 2130903043;

            // aapt resource id: 0x7f030004
            public const int DateQuestionLabel = 2130903044;

            // aapt resource id: 0x7f030005
            public const int MainScroll = 2130903045;

            // aapt resource id: 0x7f030006
            public const int MainText = 2130903046;

            // aapt resource id: 0x7f030040
            public const int MessageBoxTitleText = 2130903104;

            // aapt resource id: 0x7f030029
            public const int MultiInstructionText = 2130903081;

            // aapt resource id: 0x7f03002c
            public const int MultiQuestionText = 2130903084;

            // aapt resource id: 0x7f030028
            public const int MultiScroll = 2130903080;

            // aapt resource id: 0x7f03002a
            public const int MultiStatusText = 2130903082;

            // aapt resource id: 0x7f03002d
            public const int NoneInstructionText = 2130903085;

            // aapt resource id: 0x7f030000
            public const int NoneMediaHolder = 2130903040;

            // aapt resource id: 0x7f03002e
            public const int NoneQuestionText = 2130903086;

            // aapt resource id: 0x7f030007
            public const int QuestionPlaceholder = 2130903047;

            // aapt resource id: 0x7f030008
            public const int RecordInstructionView = 2130903048;

            // aapt resource id: 0x7f030009
            public const int RecordQuestionView = 2130903049;

            // aapt resource id: 0x7f03000a
            public const int ShowDatePickerButton = 2130903050;

            // aapt resource id: 0x7f03000b
            public const int SingleCuePossibles = 2130903051;

            // aapt resource id: 0x7f03000c
            public const int SingleCueStatus = 2130903052;

            // aapt resource id: 0x7f03000d
            public const int SingleCueView1 = 2130903053;

            // aapt resource id: 0x7f03000e
            public const int SingleCueView2 = 2130903054;

            // aapt resource id: 0x7f03000f
            public const int TimeButton = 2130903055;

            // aapt resource id: 0x7f030010
            public const int TimeInstructionView = 2130903056;

            // aapt resource id: 0x7f030011
            public const int TimeQuestionView = 2130903057;

            // aapt resource id: 0x7f030012
            public const int TimeSelectedTime = 2130903058;

            // aapt resource id: 0x7f030013
            public const int TimeStatus = 2130903059;

            // aapt resource id: 0x7f030014
            public const int ViewFilesGridRowText = 2130903060;

            // aapt resource id: 0x7f030015
            public const int btnAbort = 2130903061;

            // aapt resource id: 0x7f030016
            public const int btnAddFTP = 2130903062;

            // aapt resource id: 0x7f030017
            public const int btnBack = 2130903063;

            // aapt resource id: 0x7f030018
            public const int btnClearFiles = 2130903064;

            // aapt resource id: 0x7f030019
            public const int btnDownload = 2130903065;

            // aapt resource id: 0x7f03001a
            public const int btnNext = 2130903066;

            // aapt resource id: 0x7f03001b
            public const int btnOpenFTPAccountPage = 2130903067;

            // aapt resource id: 0x7f03001c
            public const int btnShowFiles = 2130903068;

            // aapt resource id: 0x7f03001d
            public const int btnStartInterview = 2130903069;

            // aapt resource id: 0x7f03001e
            public const int btnUploadNew = 2130903070;

            // aapt resource id: 0x7f03001f
            public const int btnUploadProject = 2130903071;

            // aapt resource id: 0x7f030020
            public const int buttonIgnoreHoldErrorDialog = 2130903072;

            // aapt resource id: 0x7f030021
            public const int buttonRedoQuestionError = 2130903073;

            // aapt resource id: 0x7f030022
            public const int dispInstruction = 2130903074;

            // aapt resource id: 0x7f030023
            public const int dispValError = 2130903075;

            // aapt resource id: 0x7f030024
            public const int dispValue = 2130903076;

            // aapt resource id: 0x7f030025
            public const int inputFloat = 2130903077;

            // aapt resource id: 0x7f030026
            public const int lstFTP = 2130903078;

            // aapt resource id: 0x7f030027
            public const int lstFilesToUse = 2130903079;

            // aapt resource id: 0x7f03002f
            public const int progressAddingAccount = 2130903087;

            // aapt resource id: 0x7f030030
            public const int progressBar1 = 2130903088;

            // aapt resource id: 0x7f030031
            public const int textValue = 2130903089;

            // aapt resource id: 0x7f030032
            public const int textViewMessageHold = 2130903090;

            // aapt resource id: 0x7f030033
            public const int title1 = 2130903091;

            // aapt resource id: 0x7f030034
            public const int title2 = 2130903092;

            // aapt resource id: 0x7f030035
            public const int title3 = 2130903093;

            // aapt resource id: 0x7f030036
            public const int txtAccount = 2130903094;

            // aapt resource id: 0x7f030037
            public const int txtFTPAccount = 2130903095;

            // aapt resource id: 0x7f030038
            public const int txtFloatError = 2130903096;

            // aapt resource id: 0x7f030039
            public const int txtFloatQuestionInstruction = 2130903097;

            // aapt resource id: 0x7f03003a
            public const int txtFloatQuestionText = 2130903098;

            // aapt resource id: 0x7f03003b
            public const int txtVersion = 2130903099;

            // aapt resource id: 0x7f03003c
            public const int txvDate = 2130903100;
        }

        public partial class Layout
        {
            // aapt resource id: 0x7f040000
            public const int DataEntryErrorHolddialog = 2130968576;

            // aapt resource id: 0x7f040001
            public const int FragDate = 2130968577;

            // aapt resource id: 0x7f040002
            public const int FragmentCharacter = 2130968578;

            // aapt resource id: 0x7f040003
            public const int Main = 2130968579;

            // aapt resource id: 0x7f04000a
            public const int MessageBoxTitle = 2130968586;

            // aapt resource id: 0x7f04000b
            public const int MultiResponseLayout = 2130968587;

            // aapt resource id: 0x7f04000c
            public const int NoneLayout = 2130968588;

            // aapt resource id: 0x7f040004
            public const int RecordingLayout = 2130968580;

            // aapt resource id: 0x7f040005
            public const int TimeLayout = 2130968581;

            // aapt resource id: 0x7f040006
            public const int TwoCueLayout = 2130968582;

            // aapt resource id: 0x7f040007
            public const int ViewFilesRow = 2130968583;

            // aapt resource id: 0x7f040008
            public const int floatfrag = 2130968584;

            // aapt resource id: 0x7f040009
            public const int fragInt = 2130968585;

            // aapt resource id: 0x7f04000d
            public const int ftp_account = 2130968589;

            // aapt resource id: 0x7f04000e
            public const int ftpaccounts = 2130968590;

            // aapt resource id: 0x7f04000f
            public const int homescreen = 2130968591;
        }
    }
}
