// The scene's audio part: the music browser (MusicMgr and its grid of music cells), the voice and
// dialogue item lists of the action maker (ListUIUtil), the voice waveform (AudioWaveform) and the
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

            // The audio and dialogue panels (ListUIUtil): the voice items of a folder, the dialogue
            // items typed in; each template beside the "Content" that ActionMaker fills.
            var voices = Node<ListUIUtil>("VoiceList", Canvas.transform);
            Node("Content", voices.transform);
            voices.itemPrefab = ListItem("VoiceItem", voices.transform);
            var dialogues = Node<ListUIUtil>("DialogueList", Canvas.transform);
            Node("Content", dialogues.transform);
            dialogues.textPrefab = ListItem("DialogueItem", dialogues.transform);
            dialogues.inputField = Input("DialogueInput", dialogues.transform);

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
            add.itemPrefab = voices.itemPrefab;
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
