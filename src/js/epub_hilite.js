// Highlights of the EPUB page. A highlight is stored as "start,end": character offsets into the
// text of the page body, which the wrapping spans and the note pins do not change.
var Hilite = {
    // The text nodes of the body in document order, leaving out script and style text.
    textNodes: function () {
        var nodes = [];
        var walker = document.createTreeWalker(document.body, NodeFilter.SHOW_TEXT, null, false);
        var node;
        while ((node = walker.nextNode())) {
            var parent = node.parentNode.nodeName.toLowerCase();
            if (parent != 'script' && parent != 'style') {
                nodes.push(node);
            }
        }
        return nodes;
    },

    // The offset in the body text of a range boundary (container, offset).
    offsetOf: function (container, offset) {
        var nodes = Hilite.textNodes();
        if (container.nodeType != Node.TEXT_NODE) {
            // A boundary between child nodes: the first text at or after that child.
            var child = container.childNodes[offset];
            var total = 0;
            for (var i = 0; i < nodes.length; i++) {
                if (child && (child === nodes[i] || child.contains(nodes[i]) || (child.compareDocumentPosition(nodes[i]) & Node.DOCUMENT_POSITION_FOLLOWING))) {
                    return total;
                }
                total += nodes[i].data.length;
            }
            return total;
        }
        var sum = 0;
        for (var j = 0; j < nodes.length; j++) {
            if (nodes[j] === container) {
                return sum + offset;
            }
            sum += nodes[j].data.length;
        }
        return sum;
    },

    // Wraps the text from start to end in spans of this class; the first span gets the id.
    wrap: function (start, end, className, id) {
        var nodes = Hilite.textNodes();
        var pos = 0;
        var first = true;
        for (var i = 0; i < nodes.length && pos < end; i++) {
            var node = nodes[i];
            var length = node.data.length;
            var from = Math.max(start, pos) - pos;
            var to = Math.min(end, pos + length) - pos;
            pos += length;
            if (to <= from) {
                continue;
            }
            if (to < length) {
                node.splitText(to);
            }
            if (from > 0) {
                node = node.splitText(from);
            }
            var span = document.createElement('span');
            span.className = className;
            if (id && first) {
                span.id = id;
            }
            first = false;
            node.parentNode.insertBefore(span, node);
            span.appendChild(node);
        }
    },

    // Marks the selection with "highlight <className>" spans and returns its "start,end", or
    // "invalid: no text" when nothing is selected.
    getNodesInDocument: function (doc, className) {
        var selection = window.getSelection();
        if (!selection || selection.rangeCount == 0 || selection.toString().trim() == '') {
            return 'invalid: no text';
        }
        var range = selection.getRangeAt(0);
        var start = Hilite.offsetOf(range.startContainer, range.startOffset);
        var end = Hilite.offsetOf(range.endContainer, range.endOffset);
        Hilite.wrap(start, end, 'highlight ' + className, null);
        return start + ',' + end;
    },

    // Draws a stored highlight as "highlight <id>" spans, the first with that id.
    applyHighlight: function (doc, value, id) {
        var parts = String(value).split(',');
        if (parts.length < 2) {
            return;
        }
        Hilite.wrap(parseInt(parts[0], 10), parseInt(parts[1], 10), 'highlight ' + id, id);
    },

    // Takes away the spans of highlight or note number hid and the note's pin.
    removeHilite: function (doc, hid) {
        var pin = document.getElementById('highlight nt_' + hid + '_ico');
        if (pin) {
            pin.parentNode.removeChild(pin);
        }
        var names = ['hl_' + hid, 'nt_' + hid];
        for (var n = 0; n < names.length; n++) {
            var spans = document.getElementsByClassName(names[n]);
            while (spans.length > 0) {
                var span = spans[0];
                var parent = span.parentNode;
                while (span.firstChild) {
                    parent.insertBefore(span.firstChild, span);
                }
                parent.removeChild(span);
                parent.normalize();
            }
        }
    }
};
