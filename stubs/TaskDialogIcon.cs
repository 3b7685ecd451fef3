// Stand-in for System.Windows.Forms.TaskDialogIcon, which Mono's Windows Forms lacks: the icons
// that DocSmith's notes use.
namespace System.Windows.Forms;

public enum TaskDialogIcon { Information, Warning, Error }
