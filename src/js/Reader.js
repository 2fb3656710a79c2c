// Functions the EPUB reader calls in its pages.

var searchKey = 0;

// 1 while search hits are to be marked.
function setSearchKey(value) {
    searchKey = value;
}

function MyApp_HighlightVEAllOccurencesOfString(term) {
    if (searchKey) {
        myHilitor.apply(term);
    }
}

function MyApp_RemoveAllHighlights() {
    myHilitor.remove();
}

// Adds "selector { rules }" to the reader's own style sheet, after the book's.
function addCSSRule(selector, rules) {
    var style = document.getElementById('readerRules');
    if (!style) {
        style = document.createElement('style');
        style.id = 'readerRules';
        document.getElementsByTagName('head')[0].appendChild(style);
    }
    style.sheet.insertRule(selector + ' {' + rules + '}', style.sheet.cssRules.length);
}

// Elements of class "trigger" show or hide the element their data-target attribute names.
function addEventToTriggerControls() {
    var triggers = document.getElementsByClassName('trigger');
    for (var i = 0; i < triggers.length; i++) {
        triggers[i].addEventListener('click', function (event) {
            var target = document.getElementById(event.currentTarget.getAttribute('data-target'));
            if (target) {
                target.style.display = target.style.display == 'none' ? '' : 'none';
            }
        });
    }
}

// The colour swatches of the note popup: the program handles the click, so it goes no further
// into the page.
function changeImage() {
    var event = window.event;
    if (event) {
        event.preventDefault();
        event.stopPropagation();
    }
}
