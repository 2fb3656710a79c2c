// Marks every occurrence of a search term in the page. The occurrences are numbered from the last
// (1) to the first (their count), as the program numbers its hits, and each gets the id
// "<number>SEARCH".
function Hilitor() {
    this.apply = function (term) {
        this.remove();
        if (!term) {
            return;
        }
        var needle = term.toLowerCase();
        var hits = [];
        var walker = document.createTreeWalker(document.body, NodeFilter.SHOW_TEXT, null, false);
        var node;
        while ((node = walker.nextNode())) {
            var parent = node.parentNode.nodeName.toLowerCase();
            if (parent == 'script' || parent == 'style') {
                continue;
            }
            var text = node.data.toLowerCase();
            var at = text.indexOf(needle);
            while (at > -1) {
                hits.push({ node: node, at: at });
                at = text.indexOf(needle, at + needle.length);
            }
        }
        // From the last hit backwards, so splitting a node leaves earlier offsets valid.
        for (var i = hits.length - 1; i >= 0; i--) {
            var hit = hits[i].node;
            if (hits[i].at + needle.length < hit.data.length) {
                hit.splitText(hits[i].at + needle.length);
            }
            var match = hits[i].at > 0 ? hit.splitText(hits[i].at) : hit;
            var span = document.createElement('span');
            span.className = 'highlight search';
            span.id = (hits.length - i) + 'SEARCH';
            span.style.backgroundColor = 'yellow';
            match.parentNode.insertBefore(span, match);
            span.appendChild(match);
        }
    };

    this.remove = function () {
        var spans = document.querySelectorAll('span.search');
        for (var i = 0; i < spans.length; i++) {
            var parent = spans[i].parentNode;
            while (spans[i].firstChild) {
                parent.insertBefore(spans[i].firstChild, spans[i]);
            }
            parent.removeChild(spans[i]);
            parent.normalize();
        }
    };
}

var myHilitor = new Hilitor();
