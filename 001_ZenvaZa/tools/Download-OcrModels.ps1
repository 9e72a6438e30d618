# Downloads the English OCR model into tessdata/ beside this project; the build copies it next to
# ZenvaZa.exe, where OcrService looks for it. Run from the project folder, then rebuild.
$ErrorActionPreference = 'Stop'
$target = Join-Path $PSScriptRoot '..\tessdata'
New-Item -ItemType Directory -Force -Path $target | Out-Null
$file = Join-Path $target 'eng.traineddata'
Invoke-WebRequest -Uri 'https://github.com/tesseract-ocr/tessdata/raw/main/eng.traineddata' -OutFile $file
Write-Host "Saved $file"
