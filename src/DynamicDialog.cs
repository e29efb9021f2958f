/*
 * Wraps a PopupDialog hierarchy so callers can fill in a header, a message, an optional image and
 * a variable number of buttons, then show it with a result callback. The constructor finds the
 * child objects by path once and caches them, and every Show call reuses those references. Buttons
 * beyond the number of options passed are hidden. The popup overload builds the result callback
 * from the popup's button actions and its abort and close handlers. It then loads the icon and
 * button sprites asynchronously, so images can appear after the dialog is already visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicDialog
{
  protected PopupDialog popupDialog;
  
  /// <summary>
  /// Pairs a plain Image and an SDF Image under one object so a sprite is drawn by just one of
  /// them; a null root gives an inert field whose Clear and Set do nothing.
  /// </summary>
  private class ImageField
  {
    private GameObject obj;
    private Image img;
    private Image sdf;
    
    public ImageField(Transform root)
    {
      if(root == null) {
        img = null;
        sdf = null;
        obj = null;
      } else {
        // A non-null root must have children named "Image" and "SDF" that carry Image components.
        img = root.Find("Image").GetComponent<Image>();
        sdf = root.Find("SDF").GetComponent<Image>();
        obj = root.gameObject;
      }
    }
    
    public void Clear()
    {
      if(obj == null) return;
      
      Set(null, true);
    }
    
    public void Set(Sprite sprite, bool isSdf)
    {
      if(obj == null) return;      
      
      // A null sprite hides the whole object instead of clearing the images.
      if(sprite == null) {
        obj.SetActive(false);
      } else {
        // Both images get the sprite, but only the one matching isSdf is enabled; for example,
        // isSdf true shows the SDF image and hides the plain one.
        img.enabled = !isSdf;
        sdf.enabled = isSdf;
        sdf.sprite = img.sprite = sprite;
        obj.SetActive(true);
      }
    }
  }
    
  private Text messageText {get; set;}

  private Text headerTxt {get; set;}
  private ImageField messageImg {get; set;}

  private GameObject headerObj {get; set;}
  private GameObject[] buttonObjs {get; set;}
  private Text[]     buttonTxts {get; set;}
  private Button[]   buttonBtns {get; set;}
  private ImageField[] buttonImgs {get; set;}
  
  private Button selectOnDismiss {get; set;}
  private Button selectOnDismissFirst {get; set;}

  public DynamicDialog(Transform xForm)
  {
    popupDialog = xForm.GetComponent<PopupDialog>();
    var content = popupDialog.transform.Find("Dialog");
    var header = content.Find("Header");
    // The header is optional; when it is absent, headerObj stays null and Show leaves header text
    // alone.
    if(header != null) {
      headerObj = header.gameObject;
      headerTxt = headerObj.GetComponentInChildren<Text>();
    } else {
      headerObj = null;
    }

    var messageT = content.Find("Content/Text");
    if(messageT != null) {
      messageText = messageT.GetComponent<Text>();
    }

    {
      messageImg = new ImageField(content.Find("Content/ImageField"));
    }
    
    var options = content.Find("Options");

    // Buttons are collected in hierarchy order under Options, and this order defines the slot
    // index that Show matches against the options array.
    buttonBtns = options.GetComponentsInChildren<Button>();
    buttonObjs = new GameObject[buttonBtns.Length];
    buttonTxts = new Text[buttonBtns.Length];
    buttonImgs = new ImageField[buttonBtns.Length];

    for(int i = 0; i < buttonBtns.Length; i++) {
      buttonTxts[i] = buttonBtns[i].GetComponentInChildren<Text>();
      buttonObjs[i] = buttonBtns[i].gameObject;
      
      var imgField = buttonBtns[i].transform.Find("ImageField");
      // Buttons without an ImageField child leave a null entry, which is why later code checks
      // buttonImgs[i] for null.
      if(imgField != null) {
        buttonImgs[i] = new ImageField(imgField);
      }
    }
  }
  
  public bool active {
    get {
      return popupDialog.gameObject.activeSelf;
    }
  }
  
  public void Hide(int result = 0)
  {
    popupDialog.DismissWithResult(result);
  }
  
  public void Show(string header, string message, Sprite image, bool sdf, System.Action<int> result, params string[] options)
  {
    if(headerObj != null) {
      // An empty or null header hides the header object, but its text is still assigned.
      headerObj.SetActive(!string.IsNullOrEmpty(header));
      headerTxt.text = header;
    }
    
    if(messageText != null) {
      messageText.text = message;
    }
     
    messageImg.Set(image, sdf);
    
    // Options beyond the slot count are dropped; with 3 buttons and 2 options, the first two are
    // labelled and shown and the third is hidden. Button images are cleared on every Show so
    // sprites from an earlier call do not linger.
    for(int i = 0; i < buttonObjs.Length; i++) {
      if(i < options.Length) {
        buttonTxts[i].text = options[i];
      }
      buttonObjs[i].SetActive(i < options.Length);
      
      if(buttonImgs[i]  != null) {
        buttonImgs[i].Clear();
      }
    }
    
    popupDialog.Show(result);
  }
  
  public void Show(string header, string message, System.Action<int> result, params string[] options)
  {
    Show(header, message, null, false, result, options);
  }

  public void Show(DraranorMessages.Popup popup)
  {
    Show(popup, null);
  }
  
  public void Show(DraranorMessages.Popup popup, System.Action<int> onClosedCallback)
  {
    var head = popup.GetHead();
    var body = popup.GetBody();
    // An in-range index with an action runs that action; a negative or out-of-range index, or a
    // button without an action, runs onAbort instead. In every case onClose and then
    // onClosedCallback follow, so res = -1 runs onAbort, onClose and the callback.
    System.Action<int> result = (int res) =>
      {
        if(res > -1 && popup.buttons != null && res < popup.buttons.Length && popup.buttons[res].action != null) {
          popup.buttons[res].action();
        } else if(popup.onAbort != null) {
          popup.onAbort();
        }
        
        if(popup.onClose != null) {
          popup.onClose();
        }

        if(onClosedCallback != null) {
          onClosedCallback(res);
        }
      };
    
    // Labels pass through Translation.Str; a popup with no buttons gives an empty array, which
    // hides every button slot.
    var options = popup.buttons != null ?
    System.Array.ConvertAll(popup.buttons,
    button => Translation.Str(button.label)) :
    new string[0];
    
    // The image is passed as null, so the message image stays hidden until a fetched sprite is
    // applied.
    Show(head, body, null, popup.icon.sdf, result, options);

    if(!string.IsNullOrEmpty(popup.icon.url)) {
      DraranorMessages.imageCache.FetchSprite(popup.icon.url, (Sprite sprite) =>
      {
        if (this == null) return;
        
        messageImg.Set(sprite, popup.icon.sdf);
      });
    } else {
      messageImg.Clear();
    }
    
    // A non-empty options array implies popup.buttons is non-null here.
    if(options.Length > 0) {
      for(int i = 0; i < popup.buttons.Length; i++) {
        // When the popup has more buttons than the dialog has slots, the extra buttons get no
        // image.
        if(i >= buttonBtns.Length) break;
        
        if(buttonImgs[i] != null && popup.buttons[i].hasImage) {
          if (!string.IsNullOrEmpty(popup.buttons[i].image.url)) {
            // The index is copied so that each callback captures its own slot instead of the loop
            // variable's final value.
            var idx = i;
            DraranorMessages.imageCache.FetchSprite(popup.buttons[idx].image.url, (Sprite sprite) =>
            {
              if (this == null) return;

                buttonImgs[idx].Set(sprite, popup.buttons[idx].image.sdf);
            });
          }else{
            buttonImgs[i].Clear();
          }
        }
      }
    }
  }
}
