// Stand-in of the nfd (native file dialog) plug-in: only the result that the dialogs' handlers get.
namespace nfd
{
    public enum NfdResult { NFD_ERROR, NFD_OKAY, NFD_CANCEL }
}
