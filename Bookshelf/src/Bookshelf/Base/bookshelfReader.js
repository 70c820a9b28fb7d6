// The reader script that every XHTML and HTML document of a book carries (WEPUBHttpAPP adds it to the head). The
// reader calls bookshelfReader (EPUBScriptBridge); the page calls its bridge, window.external.GetBridge(frame name),
// when the selection changes, a highlight or a link is clicked, the page scrolls, and with its mouse events and
// context menu. Locations are CFI steps inside the document, as the reader makes them: from the html element, an
// even step 2n is its n-th element child (with [id] when it has one), an odd step 2n+1 the text after the n-th
// element, :offset a character in that text; a range is parent,start,end.
var bookshelfReader = (function () {
    var xhtml = 'http://www.w3.org/1999/xhtml';
    var loaded = true, bridge = null, fastHighlight = false, insertionPoint = true;
    var pageBreaks = [], highlights = [], terms = [], listeners = [], layer = null, scrollTimer = null, lastSelection = '';

    // calls the page's bridge; undefined without one (a browser that gives none, or after unload)
    function tell(inCall) {
        try {
            bridge = bridge || window.external.GetBridge(window.frameElement ? window.frameElement.name : '');
            return loaded && bridge ? inCall(bridge) : undefined;
        } catch (e) {
            return undefined;
        }
    }

    function isText(inNode) {
        return inNode.nodeType === 3 || inNode.nodeType === 4;
    }

    // the steps of an element from the html element
    function elementPath(inElement) {
        var path = '';
        for (var element = inElement; element !== document.documentElement; element = element.parentNode) {
            var index = 0;
            for (var node = element.parentNode.firstChild; node; node = node.nextSibling) {
                if (node.nodeType === 1) {
                    index++;
                }
                if (node === element) {
                    break;
                }
            }
            path = '/' + (2 * index) + (element.id ? '[' + element.id + ']' : '') + path;
        }
        return path;
    }

    // the CFI of a place in the DOM (a node and an offset, as a Range gives them)
    function cfiOf(inNode, inOffset) {
        var node = inNode, offset = inOffset;
        if (!isText(node) && offset < node.childNodes.length) {
            node = node.childNodes[offset];
            offset = 0;
            if (node.nodeType === 1) {
                return elementPath(node);
            }
        }
        var parent = node.nodeType === 1 ? node : node.parentNode;
        var elements = 0, characters = 0;
        for (var child = parent.firstChild; child && child !== node; child = child.nextSibling) {
            if (child.nodeType === 1) {
                elements++;
                characters = 0;
            } else if (isText(child)) {
                characters += child.length;
            }
        }
        return elementPath(parent) + '/' + (2 * elements + 1) + ':' + (characters + (isText(node) ? offset : 0));
    }

    // the place in the DOM of a CFI, or null
    function placeOf(inCFI) {
        var node = document.documentElement, pattern = /\/(\d+)(?:\[[^\]]*\])?(?::(\d+))?/g, step;
        while ((step = pattern.exec(inCFI)) !== null) {
            var index = +step[1], elements = 0, child;
            if (index % 2 === 0) {
                for (child = node.firstChild; child && !(child.nodeType === 1 && ++elements === index / 2); child = child.nextSibling) {
                }
                if (!child) {
                    return null;
                }
                node = child;
                continue;
            }
            var offset = step[2] ? +step[2] : 0, position = 0, last = null;
            for (child = node.firstChild; child; child = child.nextSibling, position++) {
                if (child.nodeType === 1 && ++elements > (index - 1) / 2) {
                    break;
                }
                if (elements === (index - 1) / 2 && isText(child)) {
                    if (offset <= child.length) {
                        return { node: child, offset: offset };
                    }
                    offset -= child.length;
                    last = child;
                }
            }
            return last ? { node: last, offset: last.length } : { node: node, offset: position };
        }
        return { node: node, offset: 0 };
    }

    function rangeBetween(inStart, inEnd) {
        var start = placeOf(inStart), end = placeOf(inEnd);
        if (!start || !end) {
            return null;
        }
        var range = document.createRange();
        range.setStart(start.node, start.offset);
        range.setEnd(end.node, end.offset);
        return range;
    }

    // the range of a CFI range (parent,start,end) or of a point
    function rangeOf(inCFI) {
        var parts = inCFI.split(',');
        return parts.length === 3 ? rangeBetween(parts[0] + parts[1], parts[0] + parts[2]) : rangeBetween(inCFI, inCFI);
    }

    function cfiOfRange(inRange) {
        var start = cfiOf(inRange.startContainer, inRange.startOffset).match(/\/[^\/]+/g);
        var end = cfiOf(inRange.endContainer, inRange.endOffset).match(/\/[^\/]+/g);
        var common = 0;
        while (common < start.length - 1 && common < end.length - 1 && start[common] === end[common]) {
            common++;
        }
        return start.slice(0, common).join('') + ',' + start.slice(common).join('') + ',' + end.slice(common).join('');
    }

    function hits(inRange, x, y) {
        var rects = inRange.getClientRects();
        for (var i = 0; i < rects.length; i++) {
            if (x >= rects[i].left && x <= rects[i].right && y >= rects[i].top && y <= rects[i].bottom) {
                return true;
            }
        }
        return false;
    }

    // the place of the character at a point of the view
    function placeAt(x, y) {
        if (document.caretPositionFromPoint) {
            var position = document.caretPositionFromPoint(x, y);
            return position && { node: position.offsetNode, offset: position.offset };
        }
        if (document.caretRangeFromPoint) {
            var caret = document.caretRangeFromPoint(x, y);
            return caret && { node: caret.startContainer, offset: caret.startOffset };
        }
        var element = document.elementFromPoint(x, y);
        if (!element) {
            return null;
        }
        var walker = document.createTreeWalker(element, NodeFilter.SHOW_TEXT, null, false), range = document.createRange(), node;
        while ((node = walker.nextNode())) {
            for (var i = 0; i < node.length; i++) {
                range.setStart(node, i);
                range.setEnd(node, i + 1);
                if (hits(range, x, y)) {
                    return { node: node, offset: i };
                }
            }
        }
        return { node: element, offset: 0 };
    }

    // draws the highlights and the search hits over the text, in a layer after the body that no CFI counts
    function redraw() {
        if (!layer) {
            layer = document.createElementNS(xhtml, 'div');
            layer.style.cssText = 'position:absolute;left:0;top:0;pointer-events:none';
            document.documentElement.appendChild(layer);
        }
        while (layer.firstChild) {
            layer.removeChild(layer.firstChild);
        }
        var marks = highlights.map(function (h) { return { range: rangeOf(h.cfi), style: 'background:' + h.color }; })
            .concat(terms.map(function (t) { return { range: rangeBetween(t.start, t.end), style: 'background:#ff0;outline:1px solid #f90' }; }));
        marks.forEach(function (mark) {
            var rects = mark.range ? mark.range.getClientRects() : [];
            for (var i = 0; i < rects.length; i++) {
                var box = document.createElementNS(xhtml, 'div');
                box.style.cssText = 'position:absolute;opacity:0.35;' + mark.style + ';left:' + (rects[i].left + window.pageXOffset) +
                    'px;top:' + (rects[i].top + window.pageYOffset) + 'px;width:' + rects[i].width + 'px;height:' + rects[i].height + 'px';
                layer.appendChild(box);
            }
        });
    }

    function hasSelection() {
        var selection = window.getSelection();
        return selection.rangeCount > 0 && !selection.isCollapsed && /\S/.test(selection.toString());
    }

    function highlightAtPoint(x, y) {
        for (var i = highlights.length - 1; i >= 0; i--) {
            var range = rangeOf(highlights[i].cfi);
            if (range && hits(range, x, y)) {
                return highlights[i].guid;
            }
        }
        return '';
    }

    // the first character at or below the top of the view
    function cfiForScrollPosition() {
        var walker = document.createTreeWalker(document.body, NodeFilter.SHOW_TEXT, null, false), range = document.createRange(), node;
        while ((node = walker.nextNode())) {
            range.selectNodeContents(node);
            if (range.getBoundingClientRect().bottom > 0 && /\S/.test(node.data)) {
                var low = 0, high = node.length - 1;
                while (low < high) {
                    var middle = Math.floor((low + high) / 2);
                    range.setStart(node, middle);
                    range.setEnd(node, middle + 1);
                    if (range.getBoundingClientRect().bottom > 0) {
                        high = middle;
                    } else {
                        low = middle + 1;
                    }
                }
                return cfiOf(node, low);
            }
        }
        return '';
    }

    function reportSelection() {
        var text = hasSelection() ? window.getSelection().toString() : '';
        if (text !== lastSelection) {
            lastSelection = text;
            tell(function (b) { b.SelectionChanged(text.length > 0); });
        }
    }

    function button(e) {
        return [1, 4, 2][e.button] || 0;
    }

    function listen(inType, inHandler) {
        window.addEventListener(inType, inHandler, false);
        listeners.push([inType, inHandler]);
    }

    listen('mousedown', function (e) {
        if (tell(function (b) { return b.NotifyMouseDown(button(e), e.clientX, e.clientY); })) {
            e.preventDefault();
        }
    });
    listen('mousemove', function (e) {
        if (tell(function (b) { return b.NotifyMouseMove(e.buttons || 0, e.clientX, e.clientY); })) {
            e.preventDefault();
        }
    });
    listen('mouseup', function (e) {
        if (tell(function (b) { return b.NotifyMouseUp(button(e), e.clientX, e.clientY); })) {
            e.preventDefault();
        }
        if (!insertionPoint && window.getSelection().isCollapsed) {
            window.getSelection().removeAllRanges();
        }
        reportSelection();
    });
    listen('keyup', function () {
        if (!fastHighlight) {
            reportSelection();
        }
    });
    listen('mouseout', function (e) {
        if (!e.relatedTarget) {
            tell(function (b) { b.NotifyMouseLeave(); });
        }
    });
    listen('contextmenu', function (e) {
        if (tell(function (b) { return b.ShowContextMenu(e.clientX, e.clientY); })) {
            e.preventDefault();
        }
    });
    listen('selectstart', function (e) {
        if (tell(function (b) { return b.SelectionStart(); }) === false) {
            e.preventDefault();
        }
    });
    listen('click', function (e) {
        var link = e.target;
        while (link && (link.nodeType !== 1 || link.localName !== 'a' || !link.getAttribute('href'))) {
            link = link.parentNode;
        }
        if (link) {
            if (tell(function (b) { b.LinkClicked(link.href); return true; })) {
                e.preventDefault();
            }
            return;
        }
        var guid = window.getSelection().isCollapsed ? highlightAtPoint(e.clientX, e.clientY) : '';
        if (guid) {
            tell(function (b) { b.HighlightClicked(guid); });
        }
    });
    listen('scroll', function () {
        window.clearTimeout(scrollTimer);
        scrollTimer = window.setTimeout(function () {
            var cfi = cfiForScrollPosition();
            tell(function (b) { b.ScrollPositionChanged(cfi); });
        }, 250);
    });
    listen('resize', redraw);

    return {
        hasSelection: hasSelection,
        selectedText: function () {
            return hasSelection() ? window.getSelection().toString() : '';
        },
        selectionRange: function () {
            return hasSelection() ? cfiOfRange(window.getSelection().getRangeAt(0)) : '';
        },
        clearSelection: function () {
            window.getSelection().removeAllRanges();
            lastSelection = '';
        },
        setPageBreaks: function (inJSON) {
            pageBreaks = JSON.parse(inJSON);
        },
        unload: function () {
            listeners.forEach(function (l) { window.removeEventListener(l[0], l[1], false); });
            if (layer) {
                layer.parentNode.removeChild(layer);
            }
            loaded = false;
        },
        setHighlights: function (inJSON) {
            highlights = JSON.parse(inJSON);
            redraw();
        },
        highlightTerms: function (inJSON) {
            terms = JSON.parse(inJSON);
            redraw();
        },
        clearSearchHighlights: function () {
            terms = [];
            redraw();
        },
        cfiForScrollPosition: cfiForScrollPosition,
        cfiForPoint: function (x, y) {
            var place = placeAt(x, y);
            return place ? cfiOf(place.node, place.offset) : '';
        },
        highlightAtPoint: highlightAtPoint,
        isPointInSelection: function (x, y) {
            return hasSelection() && hits(window.getSelection().getRangeAt(0), x, y);
        },
        scrollToCFI: function (inCFI) {
            var range = rangeOf(inCFI);
            if (range) {
                var node = range.startContainer, offset = range.startOffset;
                if (isText(node)) {
                    range.setEnd(node, Math.min(offset + 1, node.length));
                } else {
                    range.selectNode(node.childNodes[offset] || node);
                }
                window.scrollTo(window.pageXOffset, range.getBoundingClientRect().top + window.pageYOffset);
            }
        },
        setFastHighlightMode: function (inIsActive) {
            fastHighlight = inIsActive;
        },
        setInsertionPoint: function (inIsActive) {
            insertionPoint = inIsActive;
        },
        speechText: function () {
            var start = placeOf(cfiForScrollPosition()), range = document.createRange();
            range.selectNodeContents(document.body);
            if (start && start.node !== document.documentElement) {
                range.setStart(start.node, start.offset);
            }
            return range.toString();
        },
        printInfo: function () {
            return JSON.stringify(pageBreaks);
        },
        setCursor: function (inCssCursor) {
            document.documentElement.style.cursor = inCssCursor;
        }
    };
})();

// Runs a script of the reader in this document (IEWebBrowser's calls into a frame).
function CallJS(inScript) {
    return eval(inScript);
}
