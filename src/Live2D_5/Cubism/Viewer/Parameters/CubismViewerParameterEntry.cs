/*
 * One row of the parameter list. InitializeParameter binds it to a model parameter, fills its text
 * field and slider from the parameter's value and range, and hooks both controls. Edits from
 * either control go into the CubismViewerParameter on the parameter's GameObject, not into the
 * parameter itself, and then force a model update. UpdateUi goes the other way, refreshing the
 * controls when that viewer value moves. GetName and GetId feed the hover tooltip, and
 * OnResetParameterValue writes the default into the parameter, the viewer value and both controls.
 */
using Live2D_5.Cubism.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.Parameters
{
    public class CubismViewerParameterEntry : MonoBehaviour, ICubismViewerTooltipName
    {

        [SerializeField, HideInInspector]
        private CubismParameter _parameter;

        [SerializeField, HideInInspector]
        private CubismViewerParameter _viewerParameter;

        private string _parameterName;
        private string _parameterId;

        private InputField _inputField;
        private Slider _slider;
        private CubismModel _model;
        /// <summary>
        /// Viewer value last pushed into the controls by UpdateUi. It starts at 0, so a viewer
        /// value of 0 is not shown by UpdateUi until it changes.
        /// </summary>
        private float _lastValue;


        public CubismParameter Parameter { get { return _parameter; } }


        public CubismViewerParameter ViewerParameter
        {
            get
            {
                if (_viewerParameter == null)
                {
                    // Found on the parameter's GameObject on first use and cached, so
                    // InitializeParameter must have bound a parameter first.
                    _viewerParameter = _parameter.gameObject.GetComponent<CubismViewerParameter>();
                }
                return _viewerParameter;
            }
        }


        /// <summary>
        /// パラメータの表示名称を取得する。
        /// </summary>
        /// <returns>パラメータの表示名称。</returns>
        public string GetName()
        {
            return _parameterName;
        }


        /// <summary>
        /// パラメータのIDを取得する。
        /// </summary>
        /// <returns>パラメータのID。</returns>
        public string GetId()
        {
            return _parameterId;
        }

        /// <summary>
        /// パラメータの更新。
        /// </summary>
        /// <param name="model">パラメータが属するモデル。</param>
        /// <param name="parameter">CubismParameterのインスタンス。</param>
        public void InitializeParameter(CubismModel model, CubismParameter parameter, string parameterName)
        {

            if (parameter == null || model == null)
            {
                return;
            }

            _model = model;
            _parameter = parameter;
            _parameterId = _parameter.name;
            _parameterName = parameterName;
            // The early returns below mean that a row without a slider or a "Name" child gets no
            // listeners at all. A row of a hidden panel (states loaded meanwhile) finds them too.
            _inputField = gameObject.GetComponentInChildren<InputField>(true);
            if (_inputField == null)
            {
                return;
            }
            _inputField.text = _parameter.Value.ToString();

            _slider = gameObject.GetComponentInChildren<Slider>(true);
            if (_slider == null)
            {
                return;
            }
            _slider.maxValue = _parameter.MaximumValue;
            _slider.minValue = _parameter.MinimumValue;
            // Set before this call adds its listeners, so on a fresh row this first value raises
            // no handler.
            _slider.value = _parameter.Value;

            _slider.onValueChanged.AddListener((float a) => { OnSliderValueChanged(); });

            var parameterNameText = transform.Find("Name");
            if (parameterNameText == null)
            {
                return;
            }
            // An empty display name falls back to the id, which is the parameter's GameObject
            // name.
            parameterNameText.gameObject.GetComponent<Text>().text = string.IsNullOrEmpty(parameterName) ? _parameterId : parameterName;

            if (_inputField != null)
            {
                _inputField.onValueChanged.AddListener((string a) => { OnInputFieldValueChanged(); });
            }
        }


        /// <summary>
        /// パラメータの値反映。InputField側。
        /// </summary>
        private void OnInputFieldValueChanged()
        {
            if (_slider == null || _inputField == null || _model == null)
            {
                return;
            }
            if (!float.TryParse(_inputField.text, out var value))
            {
                return;
            }
            // Setting the slider raises OnSliderValueChanged, which leaves the typed text as it is
            // unless the slider held the value within its range.
            _slider.value = value;
            // Reads the slider back rather than the typed number, so with a 0..30 range, typing 50
            // stores 30 while the text can still read 50.
            ViewerParameter.Value = _slider.value;

            // 強制的に更新。これが無いと一時停止などで表示が追従してこない。  
            _model.ForceUpdateNow();
        }


        /// <summary>
        /// パラメータの値反映。Slider側。
        /// </summary>
        private void OnSliderValueChanged()
        {
            if (_slider == null || _inputField == null || _model == null)
            {
                return;
            }

            ViewerParameter.Value = _slider.value;
            // Text that already reads this value (being typed, e.g. "0.125" or "1.") stays as it is.
            if (!float.TryParse(_inputField.text, out var shown) || shown != _slider.value)
            {
                // Two decimals, so 3 shows as "3.00" and 0.5 shows as "0.50".
                _inputField.text = _slider.value.ToString("#0.00");
            }

            // 強制的に更新。これが無いと一時停止などで表示が追従してこない。  
            _model.ForceUpdateNow();
        }
        public void UpdateUi()
        {

            if (_lastValue != ViewerParameter.Value)
            {
                if (_slider == null || _inputField == null)
                {
                    return;
                }

                _lastValue = ViewerParameter.Value;
                // Setting the slider raises OnSliderValueChanged, which stores the slider value
                // into the viewer value and forces a model update.
                _slider.value = _parameter.Value;
                _inputField.text = _parameter.Value.ToString("#0.00");
            }
        }

        /// <summary>
        /// コンポーネントの破棄処理。
        /// </summary>
        private void OnDestroy()
        {
            // GameObjectが破棄されるタイミングでSliderについたメソッド登録を解除
            if (_inputField != null)
            {
                _inputField.onValueChanged.RemoveAllListeners();
            }
            if (_slider != null)
            {
                _slider.onValueChanged.RemoveAllListeners();
            }
        }


        /// <summary>
        /// パラメータのリセットに応じて自身を更新する。
        /// </summary>
        public void OnResetParameterValue()
        {
            // Needs both controls from InitializeParameter. Setting the slider raises
            // OnSliderValueChanged, which stores the same default again.
            _parameter.Value = _parameter.DefaultValue;
            ViewerParameter.Value = _parameter.DefaultValue;

            _slider.value = _parameter.DefaultValue;
            // Plain ToString, so a default of 0 ends as "0" even though the slider handler may
            // have written "0.00".
            _inputField.text = _parameter.DefaultValue.ToString();
        }
    }
}
