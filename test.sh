#!/usr/bin/env bash
# Checks saving and opening a map through ./start.sh, on ports of its own.
cd "$(dirname "$0")"
export PORT=18080 FCGI_PORT=19000
url=http://127.0.0.1:$PORT/MapShare
map='{"center":[-73.98,40.75],"zoom":12,"layers":["crashes","schools"]}'
tmp=$(mktemp -d)
./start.sh & server=$!
trap 'kill $server; wait $server; rm -rf "$tmp" src/JSON2' EXIT
for i in {1..300}; do
    curl -sf "$url?read=none.json" >/dev/null && break
    kill -0 $server || break
    sleep 1
done

save() {
    first=$(curl -s -D "$tmp/saved" -d "$map" "$url/Create") name=${first//\"/}
    mv src/JSON src/JSON~ && touch src/JSON && status=$(curl -s -w %{http_code} -d "$map" "$url/Create")
    rm src/JSON && mv src/JSON~ src/JSON
    [[ $first == \"*.json\" && $(cat "src/JSON/$name") == "$map" && $(curl -s -d '{"zoom":3}' "$url/Create") != "$first" && $status == *500 ]]
}

open() {
    [[ $(curl -s -D "$tmp/opened" "$url?read=$name&callback=cb") == '{"center":[-73.98,40.75],"layers":["crashes","schools"],"zoom":12}' &&
        $(cat "$tmp/saved" "$tmp/opened" | grep -ciE '^(Cache-Control|Pragma): no-cache') == 4 ]]
}

empty_body() {
    before=$(ls src/JSON | wc -l)
    [[ $(curl -s -X POST "$url/Create") == '"Null"' && $(ls src/JSON | wc -l) == "$before" ]]
}

outside() {
    mkdir -p src/JSON2 && cp "src/JSON/$name" src/JSON2
    for read in never.json "../JSON2/$name"; do
        [[ $(curl -s "$url?read=$read&callback=cb") == '{"center":null,"layers":null,"zoom":0}' ]] || return 1
    done
}

passed=0 failed=0
for test in save open empty_body outside; do
    if $test; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $test"; fi
done
echo "$passed passed, $failed failed"
exit $((failed > 0))
