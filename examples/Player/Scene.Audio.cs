// The scene's audio part: the music browser (MusicMgr and its grid of music cells), the voice and
// dialogue item list of the action maker (ListUIUtil), the voice waveform (AudioWaveform) and the
// file loader (MusicLoader). AudioManager and LogMgr are among the managers of Scene.cs.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scene
    {
        static partial void BuildAudio()
        {
            new GameObject("MusicLoader").AddComponent<MusicLoader>();

            // Voice and dialogue items: both templates beside the "Content" that ActionMaker fills.
            var list = Node<ListUIUtil>("VoiceList", Canvas.transform);
            Node("Content", list.transform);
            list.itemPrefab = ListItem("VoiceItem", list.transform);
            list.textPrefab = ListItem("DialogueItem", list.transform);
            list.inputField = Input("DialogueInput", list.transform);

            // The music browser: a grid of cells, each playing its file when clicked; its "Add"
            // button adds the file to the voice items.
            var browser = Node("MusicBrowser", Canvas.transform).transform;
            var grid = Node<ScrollViewer.Example07.Example07>("Grid", browser);
            grid.content = Node<RectTransform>("Content", grid.transform);
            var cell = Template(Node("Cell", grid.transform, typeof(Image), typeof(Button)));
            cell.GetComponent<RectTransform>().sizeDelta = new Vector2(160, 40);
            var cellCtrl = cell.AddComponent<CellCtrl>();
            cellCtrl.cellType = CellType.MUSIC;
            cellCtrl.titleText = Label("Title", cell.transform);
            cellCtrl.highLightGO = Template(Node("HighLight", cell.transform, typeof(Image)));
            var add = cell.AddComponent<AddListUIItem>();
            add.itemPrefab = list.itemPrefab;
            add.addButton = Button("Add", cell.transform, "+");
            grid.cellPrefab = cell;
            Node<MusicMgr>("MusicMgr", browser).example07 = grid;

            var waveform = Node<AudioWaveform>("Waveform", Canvas.transform);
            waveform.waveformImage = waveform.gameObject.AddComponent<Image>();
            waveform.audioSource = GameObject.Find("VoicePlayer").GetComponent<AudioSource>();
        }

        // An item row of the action maker's lists: an icon, a label, and the slot it is dragged from.
        static GameObject ListItem(string name, Transform parent)
        {
            var item = Template(Node(name, parent, typeof(Image)));
            item.AddComponent<ItemSlot>().SlotType = SlotType.LIST;
            Node<Image>("Icon", item.transform);
            Label("Text", item.transform);
            return item;
        }
    }
}
